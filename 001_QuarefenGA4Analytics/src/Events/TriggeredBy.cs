/*
 * String values for what set off an action: new blank or template files, existing files, the save
 * button, closing an instance, the file menu, sharing and autosave.
 */
namespace Quarefen.GA4Analytics.Events
{
    public static class TriggeredBy
    {
        public const string NewBlank = "new_blank";
        public const string NewTemplate = "new_template";
        public const string Existing = "existing";
        public const string SaveButton = "save_button";
        public const string CloseInstance = "close_instance";
        public const string FileMenu = "file_menu";
        public const string Share = "share";
        public const string AutoSave = "autosave";
    }
}
