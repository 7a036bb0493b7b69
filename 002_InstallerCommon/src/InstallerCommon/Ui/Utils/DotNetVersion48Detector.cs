using Microsoft.Win32;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Tells whether the machine has a .NET Framework older than 4.8, which the product needs.
    /// </summary>
    public class DotNetVersion48Detector
    {
        /// <summary>
        /// The lowest "Release" value any .NET Framework 4.8 writes (528040, on Windows 10 May 2019 Update and
        /// later; other Windows versions write higher values).
        /// </summary>
        private const int DotNet48Release = 528040;

        private const string NdpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        /// <summary>
        /// True when the .NET Framework 4 "Release" value is missing or below 4.8's; the 64-bit view is read
        /// first, then the 32-bit one.
        /// </summary>
        public bool IsDotNetVersionLessThan48()
        {
            if (RegistryReader.TryReadRegistry(RegistryHive.LocalMachine, NdpKey, "Release", out int release, RegistryView.Registry64)
                || RegistryReader.TryReadRegistry(RegistryHive.LocalMachine, NdpKey, "Release", out release, RegistryView.Registry32))
            {
                return release < DotNet48Release;
            }

            return true;
        }
    }
}
