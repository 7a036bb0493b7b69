/*
 * Holds fixed identifiers for several desktop and universal app variants. Each application ID
 * constant has a matching secret constant with the same variant prefix, so a caller selects both
 * by the same variant name, while WEB_ID has no secret beside it. Because these are const fields,
 * their values are copied into calling assemblies at compile time, so a changed value reaches a
 * caller only after that caller is rebuilt.
 */
namespace MiraLor.BrivoVia.AppInfo
{
    public static class AppInfoConstants
    {
        public const string WEB_ID = "com.quarefen.web";

        /// <summary>
        /// New applicationID to use in Synchronizer to distinct from old Synchronizer for feed file
        /// </summary>
        public const string WpfSynchronizer_APP_ID = "com.quarefen.windows.mobidrive";

        public const string UwpSynchronizer_APP_ID = "com.quarefen.windows.mobidrive.universal";
        public const string UwpOfficeSuite_APP_ID = "com.quarefen.windows.universal";
        public const string UwpOfficeSuiteOneOff_APP_ID = "com.quarefen.windows.universal.oneoff2023";
        public const string WpfOfficeSuite_APP_ID = "com.quarefen.windows";
        public const string UwpPdfExtra_APP_ID = "com.quarefen.windows.pdfextra.universal";
        public const string UwpPdfExtraOneOff_APP_ID = "com.quarefen.windows.pdfextra.universal.oneoff2023";
        public const string WpfPdfExtra_APP_ID = "com.quarefen.windows.pdfextra";

        public const string WpfPdfExtra_APP_SECRET = "<WPF_PDFEXTRA_APP_SECRET>";
        public const string UwpPdfExtra_APP_SECRET = "<UWP_PDFEXTRA_APP_SECRET>";
        public const string UwpPdfExtraOneOff_APP_SECRET = "<UWP_PDFEXTRA_APP_SECRET>";

        public const string UwpSynchronizer_APP_SECRET = "<UWP_SYNCHRONIZER_APP_SECRET>";
        public const string UwpOfficeSuite_APP_SECRET = "<UWP_OFFICESUITE_APP_SECRET>";
        public const string UwpOfficeSuiteOneOff_APP_SECRET = "<UWP_OFFICESUITE_APP_SECRET>";

        public const string WpfOfficeSuite_APP_SECRET = "<WPF_OFFICESUITE_APP_SECRET>";

        /// <summary>
        /// New applicationSecret to use in Synchronizer to distinct from old Synchronizer for feed file
        /// </summary>
        public const string WpfSynchronizer_APP_SECRET = "<WPF_SYNCHRONIZER_APP_SECRET>";
    }
}
