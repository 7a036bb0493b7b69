// Stand-in for the installer host's utilities (Xeam.VisualInstaller.Utilities): logger, formatting and disk checks.
using System;
using System.Diagnostics;
using System.IO;

namespace Xeam.VisualInstaller.Utilities
{
    /// <summary>
    /// Severity of a log line.
    /// </summary>
    public enum LogType
    {
        Standard,
        Warning,
        Error,
        FatalError
    }

    /// <summary>
    /// Writes time-stamped lines to a log file and to the trace listeners.
    /// </summary>
    public class Logger
    {
        private readonly object sync = new object();
        private readonly string logFile;

        public Logger(string logFile)
        {
            this.logFile = logFile;
        }

        public void Log(string message)
        {
            Log(message, LogType.Standard);
        }

        public void Log(string message, LogType type)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}";
            Trace.WriteLine(line);
            lock (sync)
            {
                try
                {
                    File.AppendAllText(logFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // The trace line above still carries the message.
                }
            }
        }
    }
}

namespace Xeam.VisualInstaller.Utilities
{
    /// <summary>
    /// Small formatting and path helpers shared by the pages.
    /// </summary>
    public static class LittleHelpers
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Formats a byte count with the largest unit that keeps it at 1 or more, e.g. 1536 as "1.5 KB".
        /// </summary>
        public static string FormatDiskSpace(double bytes)
        {
            int unit = 0;
            while (bytes >= 1024 && unit < Units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }

            return $"{bytes:0.#} {Units[unit]}";
        }

        /// <summary>
        /// True when the path is a well-formed absolute path that is none of the reserved folders.
        /// </summary>
        public static bool IsValidInstallPath(string path, params string[] reservedFolders)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !Path.IsPathRooted(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    return false;
                }

                string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
                foreach (string reserved in reservedFolders)
                {
                    if (!string.IsNullOrEmpty(reserved) && string.Equals(full, Path.GetFullPath(reserved).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Checks an install folder against the folders the setup must not write into.
    /// </summary>
    public class DiskSpaceCalculator
    {
        private readonly MainWindowViewModel mainWindowViewModel;

        public DiskSpaceCalculator(MainWindowViewModel mainWindowViewModel)
        {
            this.mainWindowViewModel = mainWindowViewModel;
        }

        /// <summary>
        /// True when installDir is a valid absolute path other than the four reserved folders.
        /// </summary>
        public bool Validate(string installDir, string systemFolder, string windowsFolder, string programFilesFolder, string commonFilesFolder)
        {
            bool valid = LittleHelpers.IsValidInstallPath(installDir, systemFolder, windowsFolder, programFilesFolder, commonFilesFolder);
            if (!valid)
            {
                mainWindowViewModel.Model.Logger.Log($"Install folder '{installDir}' is not valid.", LogType.Warning);
            }

            return valid;
        }

        /// <summary>
        /// Sum of the bytes that packages need.
        /// </summary>
        public class DiskSpace
        {
            public ulong TotalSize { get; set; }
        }
    }
}
