namespace InstallerCommon.Ui.Resources
{
    /// <summary>
    /// Keys of the strings this library ships in Resources/Strings.xaml
    /// (pack://application:,,,/InstallerCommon.Ui;component/Resources/Strings.xaml). Each key is its own name.
    /// </summary>
    public static class LocalizationConstants
    {
        /// <summary>
        /// Install folder error when no folder is given.
        /// </summary>
        public const string ErrorMessage_InvalidPath_EmptyPath = nameof(ErrorMessage_InvalidPath_EmptyPath);

        /// <summary>
        /// Title of the cancel confirmation.
        /// </summary>
        public const string CancelConfirmationDlg_Title = nameof(CancelConfirmationDlg_Title);

        /// <summary>
        /// Question of the cancel confirmation.
        /// </summary>
        public const string CancelConfirmationDlg_Message = nameof(CancelConfirmationDlg_Message);

        /// <summary>
        /// Message when the installed product is for the other platform; {0} is the product's display name.
        /// </summary>
        public const string MixedPlatformsMessage = nameof(MixedPlatformsMessage);

        /// <summary>
        /// Title of the error page; {0} is the product's display name.
        /// </summary>
        public const string FinishErrorPage_Title = nameof(FinishErrorPage_Title);

        /// <summary>
        /// Button texts of the message box.
        /// </summary>
        public const string MessageBox_OK = nameof(MessageBox_OK);
        public const string MessageBox_Yes = nameof(MessageBox_Yes);
        public const string MessageBox_No = nameof(MessageBox_No);
    }
}
