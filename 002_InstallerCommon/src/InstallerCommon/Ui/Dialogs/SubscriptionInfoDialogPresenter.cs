using System;
using System.Windows;
using InstallerCommon.Ui.Utils;
using InstallerCommon.Ui.ViewModels;
using Microsoft.Win32;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Dialogs
{
    /// <summary>
    /// Stands before the uninstall of a product: a user with an active subscription is first told that
    /// uninstalling does not end it; anybody else goes straight to the uninstall.
    /// </summary>
    public class SubscriptionInfoDialogPresenter
    {
        /// <summary>
        /// DWORD the installed product keeps under <c>HKCU\Software\QuareFen\&lt;product&gt;</c>: nonzero while the
        /// signed-in user has an active subscription.
        /// </summary>
        public const string HasActiveSubscriptionValue = "HasActiveSubscription";

        private readonly string productName;
        private readonly string appId;
        private readonly Action uninstallAction;
        private readonly Xeam.VisualInstaller.Localization.LocalizationReader localizationReader;
        private readonly Logger logger;
        private readonly string version;
        private readonly string build;

        /// <summary>
        /// Creates the presenter for <paramref name="productName"/> (e.g. "PDFExtra", also its registry key
        /// name), whose uninstall is <paramref name="uninstallAction"/>.
        /// </summary>
        public SubscriptionInfoDialogPresenter(string productName, string appId, Action uninstallAction,
            Xeam.VisualInstaller.Localization.LocalizationReader localizationReader, Logger logger, string version, string build)
        {
            this.productName = productName;
            this.appId = appId;
            this.uninstallAction = uninstallAction ?? throw new ArgumentNullException(nameof(uninstallAction));
            this.localizationReader = localizationReader;
            this.logger = logger;
            this.version = version;
            this.build = build;
        }

        /// <summary>
        /// With an active subscription, shows the subscription dialog modally (owned by the application's main
        /// window); its Uninstall button closes it and runs the uninstall, closing it otherwise cancels the
        /// uninstall. Without one, runs the uninstall at once. Must run on the UI thread.
        /// </summary>
        public void PresentOrContinue()
        {
            if (!HasActiveSubscription())
            {
                logger?.Log("No active subscription is recorded; uninstalling.");
                uninstallAction();
                return;
            }

            logger?.Log("An active subscription is recorded; showing the subscription dialog.");
            var viewModel = new SubscriptionInfoDialogViewModel(productName, appId, uninstallAction, localizationReader, logger, version, build);
            var dialog = new SubscriptionInfoDialog(viewModel);
            Window owner = Application.Current?.MainWindow;
            if (owner != null && owner != dialog && owner.IsVisible)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            dialog.ShowDialog();
            if (!viewModel.PerformClose)
            {
                logger?.Log("The subscription dialog was closed without uninstalling.");
            }
        }

        private bool HasActiveSubscription()
        {
            return RegistryReader.TryReadRegistry(RegistryHive.CurrentUser, @"Software\QuareFen\" + productName, HasActiveSubscriptionValue, out int active)
                && active != 0;
        }
    }
}
