using System;
using System.Linq;
using Microsoft.Win32;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Finds the old PDF Extra: the edition that was installed by the office suite's setup bundle, so it is
    /// registered for uninstall as "PDF Extra" under the office suite bundle's upgrade code.
    /// </summary>
    public class OldPdfExtraDetector
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string OldDisplayName = "PDF Extra";

        /// <summary>
        /// Upgrade code of the office suite's bundle, which the old PDF Extra shared.
        /// </summary>
        private const string OldBundleUpgradeCode = "{D788C626-657B-4957-9701-4B4F4CCC123C}";

        /// <summary>
        /// True when a per-machine uninstall entry (32-bit registry view first, then 64-bit) is named "PDF Extra"
        /// and the first entry of its BundleUpgradeCode multi-string is the old bundle upgrade code, read as the
        /// setup's BundleHelper reads it when it removes the old bundle.
        /// </summary>
        public bool Detect()
        {
            return HasOldEntry(RegistryView.Registry32) || HasOldEntry(RegistryView.Registry64);
        }

        private static bool HasOldEntry(RegistryView view)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey uninstall = baseKey.OpenSubKey(UninstallKey, false))
                {
                    if (uninstall == null)
                    {
                        return false;
                    }

                    foreach (string name in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey entry = uninstall.OpenSubKey(name, false))
                        {
                            if (entry != null
                                && string.Equals(entry.GetValue("DisplayName") as string, OldDisplayName, StringComparison.Ordinal)
                                && (entry.GetValue("BundleUpgradeCode") as string[])?.FirstOrDefault() == OldBundleUpgradeCode)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is System.Security.SecurityException || e is UnauthorizedAccessException || e is System.IO.IOException)
            {
                // An unreadable part of the registry is treated as holding no old entry.
            }

            return false;
        }
    }
}
