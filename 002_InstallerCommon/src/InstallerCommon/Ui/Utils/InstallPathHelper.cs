using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Checks an install folder against the space the installation needs.
    /// </summary>
    public static class InstallPathHelper
    {
        /// <summary>
        /// True when the space free to this user on the volume of <paramref name="path"/> is less than
        /// <paramref name="size"/> bytes. The folder need not exist yet: its nearest existing parent is measured,
        /// so drive letters, mounted folders and network shares all work. Throws for a path that is not valid
        /// or whose volume cannot be read.
        /// </summary>
        public static bool IsRequiredSizeOverlowed(string path, ulong size)
        {
            string directory = Path.GetFullPath(path);
            while (!Directory.Exists(directory))
            {
                string parent = Path.GetDirectoryName(directory);
                if (string.IsNullOrEmpty(parent))
                {
                    throw new DirectoryNotFoundException($"No part of the path '{path}' exists.");
                }

                directory = parent;
            }

            if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                directory += Path.DirectorySeparatorChar;
            }

            if (!GetDiskFreeSpaceEx(directory, out ulong freeBytesAvailable, out _, out _))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return freeBytesAvailable < size;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable,
            out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);
    }
}
