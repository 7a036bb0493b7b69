/*
 * Looks up a related bundle's upgrade code in the machine-wide Uninstall registry entries, keyed
 * by bundle id. It accepts the code only when the entry's DisplayName equals the given product
 * name, and it searches the 32-bit registry view before the 64-bit one.
 */
using Microsoft.Win32;
using System.Linq;

namespace PdfExtraSetupApp.Ui
{
    public class BundleHelper
    {
        private const string UninstallSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string BundleUpgradeCodeValueName = "BundleUpgradeCode";
        private const string DisplayNameRegValueName = "DisplayName";

        public bool FindBundleUpgradeCode(string bundleId, string productName, out string upgradeCode)
        {
            // The || stops at the first view that succeeds; when the 32-bit search fails, the
            // 64-bit call overwrites upgradeCode again.
            return FindUpgradeCode(RegistryView.Registry32, bundleId, productName, out upgradeCode) ||
                FindUpgradeCode(RegistryView.Registry64, bundleId, productName, out upgradeCode);
        }

        private bool FindUpgradeCode(RegistryView registryView, string bundleId, string productName, out string upgradeCode)
        {
            bool found = false;
            upgradeCode = string.Empty;
            // A missing key, a missing value or a value that is not a multi-string throws inside
            // the try, so the method returns false with upgradeCode left empty.
            try
            {
                using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    var rkSub = UninstallSubKey + @"\" + bundleId;
                    using (RegistryKey subKey = rk.OpenSubKey(rkSub))
                    {
                        if ((string)subKey.GetValue(DisplayNameRegValueName) == productName)
                        {
                            var value = (string[])subKey.GetValue(BundleUpgradeCodeValueName);
                            upgradeCode = value.FirstOrDefault();
                            found = !string.IsNullOrWhiteSpace(upgradeCode);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return found;
        }
    }
}
