/*
 * Parameter keys for the Installation_status event built by PhasesMeasure when apply completes;
 * each constant's value equals its own name, so the keys appear in the payload exactly as written.
 */
namespace InstallerCommon.Ui.Analytics
{
    public static class EventParameters
    {
        //Installation_which
        public const string installation_type = "installation_type";

        //Installation_status
        public const string time_MSI_Downloaded_sec = "time_MSI_Downloaded_sec";
        public const string time_MSI_Cached_sec = "time_MSI_Cached_sec";
        public const string time_MSI_Executed_sec = "time_MSI_Executed_sec";
        public const string status = "status";
        public const string error_code = "error_code";
        public const string cancel_screen = "cancel_screen";
    }
}
