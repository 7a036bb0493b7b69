using System.Windows;
using Xeam.Base.UI;

namespace InstallerCommon.Ui.Dialogs
{
    /// <summary>
    /// The setup's message box: a text with an OK button, or with Yes and No. It takes the look of the
    /// "MessageBoxDialogStyle" resource (Themes/MessageBoxDialogStyle.xaml) when the application has it.
    /// </summary>
    internal partial class MessageBoxDialog : ThemedDialog
    {
        /// <summary>
        /// Creates the box; with a null <paramref name="noText"/> it has the one button <paramref name="yesText"/>.
        /// </summary>
        public MessageBoxDialog(string title, string message, string yesText, string noText)
        {
            InitializeComponent();
            Title = title;
            MessageText.Text = message;
            YesButton.Content = yesText;
            if (noText == null)
            {
                NoButton.Visibility = Visibility.Collapsed;
                YesButton.IsCancel = true;
            }
            else
            {
                NoButton.Content = noText;
            }
        }

        /// <summary>
        /// Yes (or OK), No, or None when the box was closed without a button.
        /// </summary>
        public Xeam.Base.UI.DialogResult Answer { get; private set; } = Xeam.Base.UI.DialogResult.None;

        /// <summary>
        /// Shows the box modally, centred on <paramref name="owner"/> when that window is shown, and gives the
        /// answer. Must run on the UI thread.
        /// </summary>
        public static Xeam.Base.UI.DialogResult Show(Window owner, string title, string message, string yesText, string noText)
        {
            var dialog = new MessageBoxDialog(title, message, yesText, noText);
            if (owner != null && owner.IsVisible)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            dialog.ShowDialog();
            return dialog.Answer;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            Answer = Xeam.Base.UI.DialogResult.Yes;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Answer = Xeam.Base.UI.DialogResult.No;
            Close();
        }
    }
}
