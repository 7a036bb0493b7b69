// Stand-in for OfficeSuite.TagManager's Google Analytics configuration: a GA4 measurement id and its API secret.
namespace OfficeSuite.TagManager.GoogleAnalytics
{
    /// <summary>
    /// The GA4 stream a product reports to.
    /// </summary>
    public class GoogleAnalyticsConfiguration
    {
        /// <summary>
        /// Creates a configuration for the stream <paramref name="measurementId"/> with its Measurement Protocol secret.
        /// </summary>
        public GoogleAnalyticsConfiguration(string measurementId, string apiSecret)
        {
            MeasurementID = measurementId;
            ApiSecret = apiSecret;
        }

        /// <summary>
        /// GA4 measurement id, e.g. "G-XXXXXXX".
        /// </summary>
        public string MeasurementID { get; }

        /// <summary>
        /// Measurement Protocol API secret of the stream.
        /// </summary>
        public string ApiSecret { get; }
    }
}
