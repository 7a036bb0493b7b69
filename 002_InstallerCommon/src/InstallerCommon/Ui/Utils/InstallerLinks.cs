namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Web pages the installer opens.
    /// </summary>
    public class InstallerLinks
    {
        /// <summary>
        /// Creates the links with the account dashboard at <paramref name="accountDashboard"/>.
        /// </summary>
        public InstallerLinks(string accountDashboard)
        {
            AccountDashboard = accountDashboard;
        }

        /// <summary>
        /// The account's subscription dashboard, without a trailing slash or query.
        /// </summary>
        public string AccountDashboard { get; }
    }
}
