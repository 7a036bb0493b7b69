using System;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Addresses of the servers the installer talks to. Each is a setting: it starts from its environment
    /// variable when that is set (so a test can point it at this machine), else from the product's default,
    /// and may be set in code before use.
    /// </summary>
    public static class InstallerConfiguration
    {
        /// <summary>
        /// Base address of the tag manager server the containers are downloaded from
        /// (environment variable QUAREFEN_TAGMANAGER_DOMAIN).
        /// </summary>
        public static string TagManagerDomain { get; set; } =
            FromEnvironment("QUAREFEN_TAGMANAGER_DOMAIN", "https://tagmanager.quarefen.example");

        /// <summary>
        /// Address of the account service call that gives exchange codes
        /// (environment variable QUAREFEN_MSCONNECT_API_URL).
        /// </summary>
        public static string MSConnectApiUrl { get; set; } =
            FromEnvironment("QUAREFEN_MSCONNECT_API_URL", "https://connect.quarefen.example/api/v1/exchange-code");

        /// <summary>
        /// Address of the service that gives the installer its web links
        /// (environment variable QUAREFEN_INSTALLER_LINKS_URL).
        /// </summary>
        public static string InstallerLinksUrl { get; set; } =
            FromEnvironment("QUAREFEN_INSTALLER_LINKS_URL", "https://links.quarefen.example/api/v1/installer-links");

        private static string FromEnvironment(string variable, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value.Trim();
        }
    }
}
