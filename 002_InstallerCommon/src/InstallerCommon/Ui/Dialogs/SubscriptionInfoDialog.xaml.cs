using System;
using System.ComponentModel;
using InstallerCommon.Ui.ViewModels;
using Xeam.Base.UI;

namespace InstallerCommon.Ui.Dialogs
{
    /// <summary>
    /// Tells the user that uninstalling keeps a subscription running, and offers to uninstall or to manage the
    /// subscription. Shows a <see cref="SubscriptionInfoDialogViewModel"/> and closes itself when
    /// the model asks to (PerformClose).
    /// </summary>
    internal partial class SubscriptionInfoDialog : ThemedDialog
    {
        private readonly SubscriptionInfoDialogViewModel viewModel;

        /// <summary>
        /// Creates the dialog over <paramref name="viewModel"/>.
        /// </summary>
        public SubscriptionInfoDialog(SubscriptionInfoDialogViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            Closed += (s, e) => viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SubscriptionInfoDialogViewModel.PerformClose) && viewModel.PerformClose)
            {
                if (Dispatcher.CheckAccess())
                {
                    Close();
                }
                else
                {
                    Dispatcher.BeginInvoke((Action)Close);
                }
            }
        }
    }
}
