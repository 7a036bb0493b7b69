using System;
using Microsoft.Win32;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Reads when Windows was installed on this machine (its last clean install or feature upgrade), as Windows
    /// records it in the registry.
    /// </summary>
    public class InstallDateTimeReader
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// The install time in local time: from "InstallTime" (a FILETIME, Windows 10 and later) or else
        /// "InstallDate" (seconds since 1970-01-01 UTC). DateTime.MinValue when neither can be read.
        /// </summary>
        public DateTime GetInstallDateTime()
        {
            if (RegistryReader.TryReadRegistry(RegistryHive.LocalMachine, CurrentVersionKey, "InstallTime", out long fileTime, RegistryView.Registry64)
                && fileTime > 0)
            {
                try
                {
                    return DateTime.FromFileTimeUtc(fileTime).ToLocalTime();
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Not a valid FILETIME; InstallDate is tried next.
                }
            }

            if (RegistryReader.TryReadRegistry(RegistryHive.LocalMachine, CurrentVersionKey, "InstallDate", out int seconds, RegistryView.Registry64)
                && seconds != 0)
            {
                // The DWORD is unsigned; a date after 2038 reads as a negative int.
                return DateTimeOffset.FromUnixTimeSeconds((uint)seconds).LocalDateTime;
            }

            return DateTime.MinValue;
        }
    }
}
