/*
 * Two string values separating default from custom print settings.
 */
namespace Quarefen.GA4Analytics.Events
{
    public static class PrintSettings
    {
        public const string Default = "default";
        public const string Custom = "custom";
    }
}
