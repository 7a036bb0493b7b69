using OfficeSuite.TagManager.GoogleAnalytics;

namespace InstallerCommon.Ui.Analytics
{
    /// <summary>
    /// What <see cref="DalmeMex.Init"/> needs to address every event: where the install came from, who the
    /// client is, its A/B group and the GA4 stream to report to.
    /// </summary>
    public class GA4Params
    {
        /// <summary>
        /// The referrer the installer was downloaded through; sent as the "referrer" user property.
        /// </summary>
        public string Referrer { get; set; }

        /// <summary>
        /// The GA4 client id of this installation.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// The A/B test group the tag manager gave; sent as "ab_test_group" with every event.
        /// </summary>
        public string AbTestGroup { get; set; }

        /// <summary>
        /// The GA4 measurement id and API secret events are sent with.
        /// </summary>
        public GoogleAnalyticsConfiguration GA4Config { get; set; }
    }
}
