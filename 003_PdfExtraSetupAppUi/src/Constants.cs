namespace PdfExtraSetupApp.Ui
{
    internal class Constants
    {
        public const string PdfEditorUpdaterExeName = "PdfEditorUpdate.exe";
        public const string PdfEditorUpdaterProcessName = "PdfEditorUpdate";
        public const string OldPdfEditorUpdaterProcessName = "OfficeSuite";
        /// <summary>
        /// Spaced display name. BundleHelper compares it exactly with related bundles' registry
        /// DisplayName, and it is also passed to the platform termination messages.
        /// </summary>
        public const string PdfExtra = "PDF Extra";
        /// <summary>
        /// Unspaced name, used for the language manager and as the GA4 product name.
        /// </summary>
        public const string PdfExtraProductName = "PDFExtra";
        public const string PdfEditorExeName = "PDFExtra.exe";
        public const string PdfExtraWebAnalyticsAccountId = "<WEB_ANALYTICS_ACCOUNT_ID>";
        public const string PdfExtraWebAnalyticsAppName = "PDF Extra";
        public const string PdfExtraMsAnalyticsProductionAccountId = "<MS_ANALYTICS_PRODUCTION_ACCOUNT_ID>";
        public const string PdfExtraMsAnalyticsProductionAppName = "[WPF] PDF Extra App";
        public const string PdfExtraMsAnalyticsTestAccountId = "<MS_ANALYTICS_TEST_ACCOUNT_ID>";
        public const string PdfExtraMsAnalyticsTestAppName = "PDF Extra App Test_Property";
        // https://developers.google.com/analytics/devguides/collection/protocol/ga4/reference?client_type=gtag#web-app
        public const string GA4AnalyticsProdId = "<GA4_MEASUREMENT_ID>";
        public const string GA4AnalyticsTestId = "<GA4_MEASUREMENT_ID>";
        // https://developers.google.com/analytics/devguides/collection/protocol/ga4/measurement-protocol-api-secret?client_type=gtag
        /// <summary>Go to Google Analytics &gt; Data Streams &gt; choose your stream &gt; Measurement Protocol API secrets &gt; create a secret.</summary>
        public const string GA4AnalyticsProdApiSecret = "<GA4_API_SECRET>";
        /// <summary>Go to Google Analytics &gt; Data Streams &gt; choose your stream &gt; Measurement Protocol API secrets &gt; create a secret.</summary>
        public const string GA4AnalyticsTestApiSecret = "<GA4_API_SECRET>";
    }
}
