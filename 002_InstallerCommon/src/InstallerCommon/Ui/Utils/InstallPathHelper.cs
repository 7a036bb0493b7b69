using System.IO;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Checks an install folder against the space the installation needs.
    /// </summary>
    public static class InstallPathHelper
    {
        /// <summary>
        /// True when the space free to this user on the drive of <paramref name="path"/> is less than
        /// <paramref name="size"/> bytes. Throws for a path that is not valid or whose drive cannot be read.
        /// </summary>
        public static bool IsRequiredSizeOverlowed(string path, ulong size)
        {
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            return (ulong)drive.AvailableFreeSpace < size;
        }
    }
}
