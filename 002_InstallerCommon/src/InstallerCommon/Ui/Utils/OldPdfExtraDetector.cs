using System;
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
        /// True when an uninstall entry (per machine in either registry view, or per user) is named "PDF Extra"
        /// and lists the old bundle upgrade code.
        /// </summary>
        public bool Detect()
        {
            return HasOldEntry(RegistryHive.LocalMachine, RegistryView.Registry32)
                || HasOldEntry(RegistryHive.LocalMachine, RegistryView.Registry64)
                || HasOldEntry(RegistryHive.CurrentUser, RegistryView.Default);
        }

        private static bool HasOldEntry(RegistryHive hive, RegistryView view)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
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
                                && ListsOldUpgradeCode(entry.GetValue("BundleUpgradeCode")))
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

        /// <summary>
        /// BundleUpgradeCode is a multi-string; a plain string is accepted too.
        /// </summary>
        private static bool ListsOldUpgradeCode(object value)
        {
            string[] codes = value as string[] ?? (value is string single ? new[] { single } : new string[0]);
            foreach (string code in codes)
            {
                if (string.Equals(code?.Trim(), OldBundleUpgradeCode, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
