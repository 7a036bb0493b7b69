/*
 * String constants for file location values: local folder, drive and temp.
 */
namespace Quarefen.GA4Analytics.Events
{
    public static class FileLocation
    {
        public const string LocalFolder = "local_folder";
        public const string MobiDrive = "mobi_drive";
        public const string Temp = "temp";
    }
}
