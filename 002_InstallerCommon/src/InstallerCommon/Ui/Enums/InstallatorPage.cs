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
        UpdateRequiredPage
    }
}
