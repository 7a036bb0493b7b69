/*
 * Defines the event parameter keys as string constants, each value equal to its field name.
 * CreateEvent in GA4AnalyticsImpl writes four of these keys as literal strings rather than reading
 * them from this class.
 */
namespace Quarefen.GA4Analytics.Constants
{
    public static class EventParameter
    {
        public const string engagement_time_msec = "engagement_time_msec";
        public const string session_id = "session_id";
        public const string module = "module";
        public const string engaged_session_event = "engaged_session_event";
        public const string session_engaged = "session_engaged";
        public const string channel = "channel";
        public const string ab_test_group = "ab_test_group";
        public const string logged_in = "logged_in";
        public const string app_version = "app_version";
        public const string application_id = "application_id";
        public const string updateChannel = "updateChannel";
        public const string deployment_type = "deployment_type";
    }
}
