using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// The version of the running setup. Burn runs the setup UI inside the bundle's own executable, whose
    /// version resource carries the bundle version, so that is where the version is read.
    /// </summary>
    public static class AppVersion
    {
        /// <summary>
        /// Gives the setup's version as (Item1: the full version, e.g. "10.5.49321.0"; Item2: its build number,
        /// the third part, e.g. "49321"). The executable's file version is used; when it has none, the version
        /// of the assembly that asks. Never throws: on failure ("0.0.0.0", "0") is given and the failure logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static (string Version, string Build) Get(Logger logger)
        {
            Version version = null;
            try
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    FileVersionInfo info = process.MainModule?.FileVersionInfo;
                    if (info != null && (info.FileMajorPart | info.FileMinorPart | info.FileBuildPart | info.FilePrivatePart) != 0)
                    {
                        version = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
                    }
                }
            }
            catch (Exception e)
            {
                logger?.Log($"Could not read the setup executable's version: {e.Message}", LogType.Warning);
            }

            if (version == null)
            {
                version = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version ?? new Version(0, 0, 0, 0);
            }

            string full = new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0)).ToString();
            string build = Math.Max(version.Build, 0).ToString(CultureInfo.InvariantCulture);
            logger?.Log($"Setup version {full}, build {build}.");
            return (full, build);
        }
    }
}
