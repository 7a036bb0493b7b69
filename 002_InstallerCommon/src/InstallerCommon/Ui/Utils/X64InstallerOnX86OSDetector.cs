using System;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Tells whether a 64-bit setup was started on a 32-bit Windows, where it cannot install.
    /// </summary>
    public class X64InstallerOnX86OSDetector
    {
        /// <summary>
        /// True when <paramref name="platform"/> (the bundle's PLATFORM variable) is "x64" and the operating
        /// system is 32-bit.
        /// </summary>
        public bool Detect(string platform)
        {
            return string.Equals(platform?.Trim(), CommonConstants.X64Platform, StringComparison.OrdinalIgnoreCase)
                && !Environment.Is64BitOperatingSystem;
        }
    }
}
