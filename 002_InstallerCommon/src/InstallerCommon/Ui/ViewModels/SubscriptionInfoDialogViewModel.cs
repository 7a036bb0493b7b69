/*
 * A view model for a dialog that tells the user about a subscription and offers two actions. The
 * constructor fills the title and messages from localized templates with the product name and
 * wires both commands. Uninstall raises PerformClose, then runs the caller's action.
 * ManageSubscription looks for per-user sign-in data in the registry. With an account present, it
 * trades the stored token for an exchange code; otherwise it falls back to a device id tagged with
 * the app id. It then opens the account dashboard URL for the current culture with those
 * parameters.
 */
using Microsoft.Win32;
using MiraLor.Utils;
using OfficeSuite.MSConnect.Contracts;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using InstallerCommon.Ui.Utils;
using Xeam.Base.MVVM;
using Xeam.VisualInstaller.Localization;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.ViewModels
{
    public class SubscriptionInfoDialogViewModel : INotifyPropertyChanged
    {
        private const string Password = "<cipher-password>";
        private readonly string appId;
        private readonly Action uninstallAction;
        private readonly Logger logger;
        private readonly string appVersion;
        private readonly string buildVersion;

        /// <summary>
        /// Only Uninstall sets this, and always to true; views learn of it through PropertyChanged.
        /// </summary>
        private bool performClose = false;
        private string language;

        public SubscriptionInfoDialogViewModel(string productName, string appId, Action uninstallAction, LocalizationReader localizationReader,
            Logger logger, string appVersion, string buildVersion)
        {
            this.appId = appId;
            this.uninstallAction = uninstallAction;
            this.logger = logger;
            this.appVersion = appVersion;
            this.buildVersion = buildVersion;
            UninstallCommand = new RelayCommand(Uninstall);
            ManageSubscriptionCommand = new RelayCommand(ManageSubscription);

            // The culture name is reused later for the dashboard link lookup and the exchange-code
            // API call.
            language = localizationReader.Culture.Name;
            UninstallConfirmationMessage = string.Format(localizationReader.GetString("SubscriptionInfoDialogUninstallConfirmation"), productName);
            Title = string.Format(localizationReader.GetString("SubscriptionInfoDialogTitle"), productName);
            SubscriptionMessage = string.Format(localizationReader.GetString("SubscriptionInfoDialogMessage"), productName);
        }

        public ICommand UninstallCommand { get; }

        public ICommand ManageSubscriptionCommand { get; }

        public string UninstallConfirmationMessage { get; }

        public string Title { get; }

        public string SubscriptionMessage { get; }

        public bool PerformClose
        {
            get
            {
                return performClose;
            }
            private set
            {
                performClose = value;
                // The value is stored before notifying, so a handler reading PerformClose sees the
                // new value.
                NotifyPropertyChanged(nameof(PerformClose));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void Uninstall(object obj)
        {
            // The flag is raised before the action runs, so a bound view is told to close even if
            // the action throws.
            PerformClose = true;
            uninstallAction?.Invoke();
        }

        private async void ManageSubscription(object obj)
        {
            // Stays null if the exchange call throws, in which case the dashboard opens without a
            // query string.
            string urlParameters = null;

            // The exchange path needs both stored values present and a non-empty account id;
            // anything else takes the device-id path.
            if (TryGetSingleSignInfo(out var singleSignInfo) && IsUserLogged(singleSignInfo))
            {
                try
                {
                    var exchangeCode = await GetExchangeCode(singleSignInfo);
                    urlParameters = $"xchange={exchangeCode}&aid={singleSignInfo.AccountId}";
                }
                catch (Exception ex)
                {
                    logger.Log($"Failed to get exchangeCode with Exception: {ex}");
                }
            }
            else
            {
                // The success flag is discarded and deviceId is used as the reader left it; a
                // device id "abc" with app id "x" becomes "abc:x".
                _ = new DeviceIdReader().TryReadDeviceId(out var deviceId);
                deviceId = deviceId + ":" + appId;
                urlParameters = $"deviceId={deviceId}&uninstallDialog=1";
            }

            var provider = new InstallerLinksService(logger, appId, appVersion);
            var urls = await provider.LoadOrDefaultUrls(language);

            // For example, dashboard "D" with parameters "deviceId=abc:x&uninstallDialog=1"
            // becomes "D/?deviceId=abc:x&uninstallDialog=1".
            var redirectToPartnerDashboardUrl = BuildAccountDashboardUrl(urls.AccountDashboard, urlParameters);

            try
            {
                // Failures to launch are logged rather than rethrown, so the dialog stays usable.
                Process.Start(redirectToPartnerDashboardUrl);
            }
            catch (Exception ex)
            {
                logger.Log($"Failed to open manage subscription URL with ex: {ex}");
            }
        }

        private async Task<string> GetExchangeCode(SingleSignInfo singleSignInfo)
        {
            string apiKey = string.Empty;
            var api = new MSConnectAPI(this.appId, apiKey, InstallerConfiguration.MSConnectApiUrl, language, buildVersion);
            return await api.GetExchangeCode(singleSignInfo.AccountId, singleSignInfo.Token, "com.quarefen.web", CancellationToken.None);
        }

        private string BuildAccountDashboardUrl(string domain, string urlParameters)
        {
            // Null or empty parameters return the domain unchanged, with no "/?" appended.
            var url = domain;
            if (!string.IsNullOrEmpty(urlParameters))
            {
                url = domain + "/?" + urlParameters;
            }

            return url;
        }

        private bool IsUserLogged(SingleSignInfo singleSignInfo)
        {
            // Only the account id is checked here; the token was already required non-empty by
            // TryGetSingleSignInfo.
            return !string.IsNullOrEmpty(singleSignInfo.AccountId);
        }

        private bool TryGetSingleSignInfo(out SingleSignInfo singleSignInfo)
        {
            try
            {
                // The account id is read first, and the token is read only if that read succeeds.
                if (RegistryReader.TryReadRegistry(RegistryHive.CurrentUser, @"Software\QuareFen", "SingleSignInfoAccountId",
                        out string accountId) &&
                    RegistryReader.TryReadRegistry(RegistryHive.CurrentUser, @"Software\QuareFen", "SingleSignInfoToken",
                        out string encryptedToken))
                {
                    if (!string.IsNullOrEmpty(accountId) && !string.IsNullOrEmpty(encryptedToken))
                    {
                        // The token is stored encrypted and is decrypted with the class constant
                        // before use.
                        var token = StringCipher.Decrypt(encryptedToken, Password);
                        singleSignInfo = new SingleSignInfo(accountId, token);
                        return true;
                    }
                }
            }
            catch
            {
            }

            singleSignInfo = null;
            return false;
        }
    }
}
