/*
 * Event name constants for the save and save-as actions.
 */
namespace Quarefen.GA4Analytics.Events
{
    public static class SaveEvents
    {
        public const string save = "save";
        public const string save_as = "save_as";
    }
}
