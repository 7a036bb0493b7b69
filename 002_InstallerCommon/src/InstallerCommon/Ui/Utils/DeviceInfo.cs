using Microsoft.Win32;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// The machine's maker and model, as its firmware reports them to Windows.
    /// </summary>
    public static class DeviceInfo
    {
        /// <summary>
        /// Windows copies the firmware's SMBIOS system information to this key at start-up.
        /// </summary>
        private const string BiosKey = @"HARDWARE\DESCRIPTION\System\BIOS";

        /// <summary>
        /// The system manufacturer, e.g. "Dell Inc."; empty, with a logged warning, when it cannot be read.
        /// </summary>
        public static string GetManufacturer(Logger logger)
        {
            return ReadBiosValue("SystemManufacturer", "manufacturer", logger);
        }

        /// <summary>
        /// The system model, e.g. "XPS 13 9310"; empty, with a logged warning, when it cannot be read.
        /// </summary>
        public static string GetModel(Logger logger)
        {
            return ReadBiosValue("SystemProductName", "model", logger);
        }

        private static string ReadBiosValue(string valueName, string description, Logger logger)
        {
            if (RegistryReader.TryReadRegistry(RegistryHive.LocalMachine, BiosKey, valueName, out string value, RegistryView.Default, string.Empty)
                && !string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }

            logger?.Log($"Could not read the device {description} from HKLM\\{BiosKey}\\{valueName}.", LogType.Warning);
            return string.Empty;
        }
    }
}
