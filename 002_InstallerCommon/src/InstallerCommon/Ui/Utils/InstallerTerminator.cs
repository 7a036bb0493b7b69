using System;
using System.Globalization;
using System.Windows;
using InstallerCommon.Ui.Dialogs;
using InstallerCommon.Ui.Resources;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Ends a setup that must not go on: tells the user why, then closes the setup.
    /// </summary>
    public static class InstallerTerminator
    {
        /// <summary>
        /// Shows the localized message <paramref name="messageKey"/> under the title <paramref name="titleKey"/>
        /// (both formatted with <paramref name="displayName"/> as {0}) in a message box owned by the setup window,
        /// then marks the run canceled (so the engine stops at its next callback) and closes the setup by ending
        /// its UI thread's dispatcher (the host's run then ends). Closing the window instead would run the window's
        /// cancel prompts. A run that Burn started without questions (display None, Embedded or Passive) only logs the message.
        /// Runs on the window's thread whichever thread calls it.
        /// </summary>
        public static void ShowMessageAndTerminate(MainWindowViewModel mainVm, string displayName, string messageKey, string titleKey)
        {
            Window window = mainVm.MainWindow;
            Action terminate = () =>
            {
                var reader = mainVm.LocalizationReader;
                string message = Format(reader.GetString(messageKey), displayName);
                string title = Format(reader.GetString(titleKey), displayName);
                mainVm.Model.Logger.Log($"The setup stops: {message}", LogType.Error);

                if (!IsUnattended(mainVm))
                {
                    MessageBoxDialog.Show(window, title, message, reader.GetString(LocalizationConstants.MessageBox_OK), null);
                }

                mainVm.RequestCancel(false);

                if (window != null)
                {
                    window.Hide();
                    window.Dispatcher.InvokeShutdown();
                }
            };

            if (window == null || window.Dispatcher.CheckAccess())
            {
                terminate();
            }
            else
            {
                window.Dispatcher.Invoke(terminate);
            }
        }

        private static bool IsUnattended(MainWindowViewModel mainVm)
        {
            Display? display = mainVm.Bootstrapper?.Command.Display;
            return display == Display.None || display == Display.Embedded || display == Display.Passive;
        }

        /// <summary>
        /// Fills {0} with the display name; a text without placeholders, or with broken ones, is used as it is.
        /// </summary>
        internal static string Format(string text, string displayName)
        {
            try
            {
                return string.Format(CultureInfo.CurrentCulture, text ?? string.Empty, displayName);
            }
            catch (FormatException)
            {
                return text;
            }
        }
    }
}
