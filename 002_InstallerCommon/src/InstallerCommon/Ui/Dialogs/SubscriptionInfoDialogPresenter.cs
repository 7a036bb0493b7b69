using System;
using System.Windows;
using InstallerCommon.Ui.ViewModels;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Dialogs
{
    /// <summary>
    /// Stands before the uninstall of a product: the user is first told that uninstalling does not end a
    /// subscription, and chooses to uninstall or to manage the subscription.
    /// </summary>
    public class SubscriptionInfoDialogPresenter
    {
        private readonly string productName;
        private readonly string appId;
        private readonly Action uninstallAction;
        private readonly Xeam.VisualInstaller.Localization.LocalizationReader localizationReader;
        private readonly Logger logger;
        private readonly string version;
        private readonly string build;

        /// <summary>
        /// Creates the presenter for <paramref name="productName"/> (e.g. "PDFExtra"), whose uninstall is
        /// <paramref name="uninstallAction"/>.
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
        /// Shows the subscription dialog modally (owned by the application's main window); its Uninstall
        /// button closes it and runs the uninstall, closing it otherwise cancels the uninstall. Must run on the
        /// UI thread.
        /// </summary>
        public void PresentOrContinue()
        {
            logger?.Log("Showing the subscription dialog before uninstalling.");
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
    }
}
