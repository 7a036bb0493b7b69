using Microsoft.Win32;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Reads the device id that the installed product stored for this machine, so web pages can tell the device.
    /// </summary>
    public class DeviceIdReader
    {
        private const string KeyPath = @"Software\QuareFen";
        private const string ValueName = "DeviceId";

        /// <summary>
        /// Reads <c>DeviceId</c> under <c>Software\QuareFen</c>, from the current user first, then from the machine
        /// (64-bit, then 32-bit view). False, with an empty <paramref name="deviceId"/>, when none is stored.
        /// </summary>
        public bool TryReadDeviceId(out string deviceId)
        {
            if (TryRead(RegistryHive.CurrentUser, RegistryView.Default, out deviceId)
                || TryRead(RegistryHive.LocalMachine, RegistryView.Registry64, out deviceId)
                || TryRead(RegistryHive.LocalMachine, RegistryView.Registry32, out deviceId))
            {
                return true;
            }

            deviceId = string.Empty;
            return false;
        }

        private static bool TryRead(RegistryHive hive, RegistryView view, out string deviceId)
        {
            return RegistryReader.TryReadRegistry(hive, KeyPath, ValueName, out deviceId, view, string.Empty)
                && !string.IsNullOrWhiteSpace(deviceId);
        }
    }
}
