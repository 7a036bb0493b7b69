/*
 * View model for the final setup page. It chooses title and subtitle texts from whether setup was
 * canceled, the installation mode and whether an older .NET version was found, and it exposes
 * commands for that page's buttons. The launch command reads the install folder through
 * PdfEditorInstallPath, starts the main executable there and shuts setup down. The finalize
 * command opens an uninstall survey address, built from device manufacturer, model and UI culture,
 * when an uninstall was not canceled, and then runs the base CloseCommand. StartAutoUpdater starts
 * an updater executable from the same folder.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Xeam.VisualInstaller;
using Xeam.Base.MVVM;
using Xeam.VisualInstaller.Resources;
using Xeam.VisualInstaller.Status;
using InstallerCommon.Ui.Utils;
using System.IO;
using System.Diagnostics;
using InstallerCommon.Ui.Analytics;

namespace PdfExtraSetupApp.Ui.ViewModels
{
    public class FinishPageCustomViewModel : FinishPageViewModel
    {
        /// <summary>
        /// Format template with three placeholders, filled in order by the escaped manufacturer,
        /// model and culture name in ShowSurvey.
        /// </summary>
        private const string SurveyAddressWithParams = "https://www.help-center.example/helpcenter/uninstall-survey"
            + "?manufacturer={0}" + "&model={1}" + "&lang={2}";
        private RelayCommand launchPdfExtraCommand;
        private RelayCommand finalizeUninstallationCommand;

        public FinishPageCustomViewModel(MainWindowViewModel mainViewModel) : base(mainViewModel)
        {
            // On cancel, only the Install, Uninstall and Repair modes change any strings, and
            // other modes keep what the base class set. Install replaces both Title and Subtitle,
            // while the other two replace only Subtitle.
            if (mainViewModel.Canceled)
            {
                if (InstallationMode == InstallationMode.Install)
                {
                    Title = LocalizationReader.GetString("FinishPage_CancelledText");
                    Subtitle = LocalizationReader.GetString("InstallationCanceledText");
                }
                else if (InstallationMode == InstallationMode.Uninstall)
                {
                    Subtitle = LocalizationReader.GetString("UninstallationCanceledText");
                }
                else if (InstallationMode == InstallationMode.Repair)
                {
                    Subtitle = LocalizationReader.GetString("RepairCanceledFinishText");
                }
            }
            else
            {
                // The .NET flag is copied from the main window once, at construction, so later
                // changes on the window are not reflected here.
                var mainVm = mainViewModel.MainWindow as MainWindow;
                WasDotNetVersionLessThan48 = mainVm.IsDotNetVersionLessThan48;

                if (WasDotNetVersionLessThan48)
                {
                    Title = LocalizationReader.GetString("AlmostThereMessage");
                }
                else
                {
                    Title = LocalizationReader.GetString("FinishPage_TitleInstallComplete");
                }

                Subtitle = LocalizationReader.GetString("PdfExtraFinishPage_SubtitleInstallComplete");
            }
            // Commands are created last, and both command properties return null until this runs.
            InitCommands();
        }

        /// <summary>
        /// Gets the LaunchPdfExtraCommand property.
        /// </summary>
        public ICommand LaunchPdfExtraCommand
        {
            get { return this.launchPdfExtraCommand; }
        }

        /// <summary>
        /// Gets the FinalizeUninstallationCommand property.
        /// </summary>
        public ICommand FinalizeUninstallationCommand
        {
            get { return this.finalizeUninstallationCommand; }
        }

        /// <summary>
        /// Flag indicating whether a .Net version less than 4.8 was found prior to installation.
        /// </summary>
        public bool WasDotNetVersionLessThan48 { get; private set; }

        internal void StartAutoUpdater()
        {
            try
            {
                // Path.Combine throws on a null folder, so a failed registry lookup ends in the
                // catch below, just as a Process.Start failure does.
                string installDir = PdfEditorInstallPath.Get();
                var pathToLaunch = Path.Combine(installDir, "PdfEditorUpdate.exe");

                Process.Start(pathToLaunch);
            }
            catch (Exception)
            {
                Model.Logger.Log("Failed to start AutoUpdater.");
            }
        }

        /// <summary>
        /// Method shows survey page when the respective setup phase is "Uninstall".
        /// </summary>
        internal void ShowSurvey()
        {
            // Runs only after an uninstall that was not canceled; in every other case this method
            // does nothing.
            if (InstallationMode == InstallationMode.Uninstall && !MainWindowViewModel.Canceled)
            {
                string manufacturer = DeviceInfo.GetManufacturer(Model.Logger);
                string model = DeviceInfo.GetModel(Model.Logger);

                string currentLanguage = GetCurrentLanguage();


                // Each value is escaped separately before substitution, so spaces or ampersands
                // cannot break the query string; a culture name such as en-US passes through
                // unchanged.
                Process.Start(
                    string.Format(
                        SurveyAddressWithParams,
                        EscapeUrlParam(manufacturer),
                        EscapeUrlParam(model),
                        EscapeUrlParam(currentLanguage)));
            }
        }

        /// <summary>
        /// Returns the current language of the setup.
        /// </summary>
        /// <returns>Current language of the setup.</returns>
        private string GetCurrentLanguage()
        {
            // Name is the culture tag, for example en-US, or an empty string for the invariant
            // culture.
            return MainWindowViewModel.LocalizationReader.Culture.Name;
        }

        /// <summary>
        /// Escapes the string provided.
        /// </summary>
        /// <param name="param">The provided url parameter.</param>
        /// <returns>Returns the escaped string.
        /// In case of error - returns an empty string.</returns>
        private string EscapeUrlParam(string param)
        {
            try
            {
                // A null parameter makes EscapeDataString throw. That failure, like any other, is
                // logged and replaced by an empty string, so the survey still opens with that
                // parameter blank.
                return Uri.EscapeDataString(param);
            }
            catch
            {
                Model.Logger.Log(string.Format("Failed to escape survey parameter '{0}'.", param));
            }

            return string.Empty;
        }

        private void InitCommands()
        {
            this.launchPdfExtraCommand = new RelayCommand(param =>
            {
                LaunchPdfExtra();
            });

            this.finalizeUninstallationCommand = new RelayCommand(param =>
            {
                FinalizeUninstallation();
            });
        }

        /// <summary>
        /// Method shows survey page if needed and closes the current setup.
        /// </summary>
        private void FinalizeUninstallation()
        {
            // CloseCommand runs after ShowSurvey returns, whether or not a survey was opened.
            ShowSurvey();
            CloseCommand.Execute(null);
        }

        private void LaunchPdfExtra()
        {
            try
            {
                string installDir = PdfEditorInstallPath.Get();
                var pathToLaunch = Path.Combine(installDir, "PDFExtra.exe");
                Process.Start(pathToLaunch);

                // Shutdown is reached only when Process.Start did not throw; on failure, setup
                // stays open and only a log entry is written.
                Application.Current.Shutdown();
            }
            catch (Exception)
            {
                Model.Logger.Log("Failed to start PDF Extra.");
            }
        }
    }
}
