// Stand-in for the installer host's status model (Xeam.VisualInstaller.Status): mode, packages and the final result.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Xeam.VisualInstaller.Status
{
    /// <summary>
    /// What the setup is doing.
    /// </summary>
    public enum InstallationMode
    {
        Install,
        Uninstall,
        Repair,
        Maintenance,
        Layout
    }

    /// <summary>
    /// Outcome of the apply phase, from the engine's status.
    /// </summary>
    public enum InstallationResult
    {
        Success,
        Failed
    }

    /// <summary>
    /// Sizes a package needs once installed.
    /// </summary>
    public class PackageInstallSize
    {
        public ulong TotalMaxSize { get; set; }
    }

    /// <summary>
    /// What the engine reported for a package.
    /// </summary>
    public class PackageInstallResult
    {
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// One package of the bundle, as detected.
    /// </summary>
    public class Package
    {
        public string PackageId { get; set; }

        public string DisplayName { get; set; }

        public PackageState InitialState { get; set; }

        public ulong PackageSize { get; set; }

        public PackageInstallSize RequiredInstallSize { get; } = new PackageInstallSize();

        public PackageInstallResult InstallResult { get; } = new PackageInstallResult();
    }

    /// <summary>
    /// Result of the whole run; PackageId names the package that failed, if any.
    /// </summary>
    public class FinalResult
    {
        public InstallationResult Result { get; set; }

        public int ErrorCode { get; set; }

        public string PackageId { get; set; }
    }

    /// <summary>
    /// The launch action, the packages and the final result.
    /// </summary>
    public class StatusInfo
    {
        public LaunchAction BurnAction { get; set; }

        public FinalResult FinalResult { get; } = new FinalResult();

        public List<Package> Packages { get; } = new List<Package>();

        public Package GetPackageById(string packageId)
        {
            return Packages.FirstOrDefault(p => p.PackageId == packageId);
        }
    }

    /// <summary>
    /// Host information about loaded plug-ins; the plug-in imports it statically and calls nothing.
    /// </summary>
    public static class PluginInfoCollector
    {
    }
}
