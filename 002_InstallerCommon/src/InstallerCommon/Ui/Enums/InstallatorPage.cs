namespace InstallerCommon.Ui.Enums
{
    /// <summary>
    /// Pages the installer window can show; None means no page is selected.
    /// </summary>
    public enum InstallatorPage
    {
        None,
        InstallWelcomePage,
        InstallationOptionsPage,
        ProgressPage,
        FinishPage,
        MaintenancePage,
        ProcessUninstall,
        Error,
        RunningDocuments,
        SystemValidation,
        NewerVersion,
        Common,
        PdfExtraUpdateRequiredPage,
        UpdateRequiredPage,

        /// <summary>
        /// The progress page in any mode but Maintenance.
        /// </summary>
        ProgressInstall,

        /// <summary>
        /// The progress page in Maintenance mode.
        /// </summary>
        ProgressChange
    }
}
