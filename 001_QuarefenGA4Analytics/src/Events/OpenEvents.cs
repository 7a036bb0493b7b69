/*
 * Holds the event name constant for opening a file.
 */
namespace Quarefen.GA4Analytics.Events
{
    public static class OpenEvents
    {
        public const string file_open = "file_open";
    }
}
