/*
 * Returns the install folder of the installed application, read as a string value from a fixed key
 * under the local machine registry hive, trying the 64-bit view first and the 32-bit view second.
 */
using InstallerCommon.Ui.Utils;
using Microsoft.Win32;

namespace PdfExtraSetupApp.Ui
{
    public class PdfEditorInstallPath
    {
        private const string RegistryName = "InstallLocation";

        private static readonly string RegistryPath = "Software\\Quarefen\\PDFExtra";

        public static string Get()
        {
            string installLocation;
            if (!RegistryReader.TryReadRegistry<string>(RegistryHive.LocalMachine, RegistryPath, RegistryName, out installLocation, RegistryView.Registry64, null))
            {
                // The 32-bit read runs only when the 64-bit read reports failure, and its result
                // is returned whether or not it succeeds.
                RegistryReader.TryReadRegistry<string>(RegistryHive.LocalMachine, RegistryPath, RegistryName, out installLocation, RegistryView.Registry32, null);
            }

            return installLocation;
        }
    }
}
