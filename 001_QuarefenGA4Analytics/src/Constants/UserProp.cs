namespace Quarefen.GA4Analytics.Constants
{
    /// <summary>
    /// Keys for EventRequest.AddProperty. Each key is sent once per request, and the first value
    /// wins.
    /// </summary>
    public static class UserProp
    {
        public const string country = "country";
        public const string language = "language";
        public const string referrer = "referrer";

        /// <summary>
        /// The storage keys carry no notes on their value formats; callers pass them as strings.
        /// </summary>
        public const string storage_tier = "storage_tier";

        public const string storage_size = "storage_size";

        //
        // Summary:
        //     The operating system: Windows, OS X, Linux, etc.
        public const string os = "os";

        //
        // Summary:
        //     Operating system version.
        public const string os_version = "os_version";

        //
        // Summary:
        //     The device manufacturer.
        public const string manufacturer = "manufacturer";

        //
        // Summary:
        //     The device model name.
        public const string model = "model";

        //
        // Summary:
        //     The architecture of the system: x86, x64.
        public const string os_system_type = "os_system_type";

        //
        // Summary:
        //     The device type: Desktop, Tablet, Phone.
        public const string device_form = "device_form";

        //
        // Summary:
        //     The screen resolution as read by GAW: 1920x1080, 1280x1024, etc.
        public const string screen_resolution = "screen_resolution";
    }
}
