using System;
using Microsoft.Win32;
using InstallerCommon.Ui.Resources;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Refuses to update an installed product with a setup for the other platform (a 32-bit product with the
    /// 64-bit setup or the other way round): Windows would keep both, side by side.
    /// </summary>
    public class InstallerMixedPlatforms
    {
        private const string ProductKeyFormat = @"Software\QuareFen\{0}";
        private const string InstallLocationValue = "InstallLocation";

        /// <summary>
        /// Compares <paramref name="platform"/> (the bundle's PLATFORM: "x86" or "x64") with the platform of the
        /// installed <paramref name="productName"/>, and when they differ shows the "MixedPlatformsMessage" text
        /// under the title <paramref name="titleKey"/> (both formatted with <paramref name="displayName"/>) and
        /// ends the setup through <see cref="InstallerTerminator"/>. The installed platform is where the product
        /// registered its install location: the 64-bit registry view means x64, the 32-bit view (WOW6432Node)
        /// x86. Nothing happens when either platform is unknown.
        /// </summary>
        public void TerminateIfMixedPlatforms(string platform, string displayName, string titleKey, string productName, MainWindowViewModel mainVm)
        {
            Logger logger = mainVm.Model.Logger;
            string installedPlatform = GetInstalledPlatform(productName);
            if (string.IsNullOrWhiteSpace(platform) || installedPlatform == null)
            {
                logger.Log($"Platform check skipped: setup platform '{platform}', installed platform '{installedPlatform ?? "unknown"}'.");
                return;
            }

            if (!string.Equals(platform.Trim(), installedPlatform, StringComparison.OrdinalIgnoreCase))
            {
                logger.Log($"The installed {productName} is {installedPlatform}, this setup is {platform}.", LogType.Error);
                InstallerTerminator.ShowMessageAndTerminate(mainVm, displayName, LocalizationConstants.MixedPlatformsMessage, titleKey);
            }
        }

        /// <summary>
        /// "x64", "x86", or null when the product's install location is found in neither view or in both.
        /// </summary>
        private static string GetInstalledPlatform(string productName)
        {
            string key = string.Format(ProductKeyFormat, productName);
            if (!Environment.Is64BitOperatingSystem)
            {
                return HasInstallLocation(key, RegistryView.Default) ? CommonConstants.X86Platform : null;
            }

            bool in64 = HasInstallLocation(key, RegistryView.Registry64);
            bool in32 = HasInstallLocation(key, RegistryView.Registry32);
            if (in64 == in32)
            {
                return null;
            }

            return in64 ? CommonConstants.X64Platform : CommonConstants.X86Platform;
        }

        private static bool HasInstallLocation(string key, RegistryView view)
        {
            return RegistryReader.TryReadRegistry(RegistryHive.LocalMachine, key, InstallLocationValue, out string location, view)
                && !string.IsNullOrWhiteSpace(location);
        }
    }
}
