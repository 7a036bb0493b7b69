using System;
using System.Windows;
using InstallerCommon.Ui.Resources;
using Xeam.VisualInstaller;

namespace InstallerCommon.Ui.Dialogs
{
    /// <summary>
    /// Asks the user to confirm that the running setup should be canceled.
    /// </summary>
    public static class CancelConfirmationDlgPresenter
    {
        /// <summary>
        /// Shows the localized Yes/No question, owned by the setup window, and gives the answer: Yes, No, or None
        /// when the box was closed without an answer. Runs on the window's thread whichever thread calls it.
        /// </summary>
        public static Xeam.Base.UI.DialogResult Show(MainWindowViewModel mainVm)
        {
            Window owner = mainVm.MainWindow;
            Func<Xeam.Base.UI.DialogResult> ask = () =>
            {
                var reader = mainVm.LocalizationReader;
                Xeam.Base.UI.DialogResult answer = MessageBoxDialog.Show(
                    owner,
                    reader.GetString(LocalizationConstants.CancelConfirmationDlg_Title),
                    reader.GetString(LocalizationConstants.CancelConfirmationDlg_Message),
                    reader.GetString(LocalizationConstants.MessageBox_Yes),
                    reader.GetString(LocalizationConstants.MessageBox_No));
                mainVm.Model.Logger.Log($"Cancel confirmation answered: {answer}.");
                return answer;
            };

            return owner == null || owner.Dispatcher.CheckAccess() ? ask() : owner.Dispatcher.Invoke(ask);
        }
    }
}
