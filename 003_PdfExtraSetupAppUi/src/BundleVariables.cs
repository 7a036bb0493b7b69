namespace PdfExtraSetupApp.Ui
{
    /// <summary>
    /// Names of the bundle variables the options page writes for the packages to read.
    /// </summary>
    public static class BundleVariables
    {
        /// <summary>
        /// "1" asks the packages for desktop shortcuts; empty asks for none.
        /// </summary>
        public const string CreateDesktopShorcutsVar = "CreateDesktopShortcuts";

        /// <summary>
        /// "1" asks the packages for start menu shortcuts; empty asks for none.
        /// </summary>
        public const string CreateStartMenuShortcutsVar = "CreateStartMenuShortcuts";

        /// <summary>
        /// "1" makes PDF Extra open the Microsoft Office file types by default; "0" leaves them.
        /// </summary>
        public const string MSFilesAssociation = "MSFilesAssociation";
    }
}
