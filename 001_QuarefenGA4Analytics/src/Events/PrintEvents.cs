/*
 * Holds the event name constant for printing.
 */
namespace Quarefen.GA4Analytics.Events
{
    public static class PrintEvents
    {
        public const string print = "print";
    }
}
