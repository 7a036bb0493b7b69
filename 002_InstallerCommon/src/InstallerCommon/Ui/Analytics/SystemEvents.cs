namespace InstallerCommon.Ui.Analytics
{
    /// <summary>
    /// Constants representing the names of the system events (that are send automatically on certain actions)
    /// </summary>
    public static class SystemEvents
    {
        public const string install_success = "install_success";

        public const string installer_started = "installer_started";

        public const string Installation_status = "Installation_status";
    }
}
