/*
 * String values for the ways a save can come about, such as autosave, the file menu, sharing, or
 * changing the file type.
 */
namespace Quarefen.GA4Analytics.Events
{
    public static class SaveFile
    {
        public const string AutoSave = "autosave";
        public const string FileMenu = "file_menu";
        public const string Share = "share";
        public const string ChangeFileType = "change_filetype";
        public const string SaveACopy = "save_a_copy";
        public const string SaveNewFile = "save_new_file";
    }
}
