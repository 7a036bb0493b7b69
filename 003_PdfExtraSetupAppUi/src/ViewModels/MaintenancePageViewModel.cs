/*
 * View model for the maintenance page, offering repair, uninstall and launch actions. Repair and
 * uninstall share one sequence: track an event, try to stop the office suite service, set the
 * installation mode, and then either plan the bootstrapper action at once when no running
 * applications are found or move to the next page with the pending step recorded. Uninstall first
 * goes through a subscription info dialog presenter, which is handed UninstallCore rather than
 * having it called here.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Xeam.Base.MVVM;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Resources;
using Xeam.VisualInstaller.Status;
using InstallerCommon.Ui.Analytics;
using InstallerCommon.Ui.Utils;
using static Xeam.VisualInstaller.Status.PluginInfoCollector;
using static InstallerCommon.Ui.Resources.ExecutableConstants;
using Xeam.VisualInstaller.Utilities;
using Microsoft.Win32;
using System;
using Xeam.VisualInstaller.Localization;

namespace PdfExtraSetupApp.Ui.ViewModels
{
    public class MaintenancePageViewModel : MaintenanceWelcomePageViewModel
    {
        public MaintenancePageViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            Title = LocalizationReader.GetString("MaintenancePageTitle");
        }

        public MaintenancePageViewModel() : this(null)
        {
        }

        public ICommand RepairCommand
        {
            get
            {
                // Each read of the property creates a new command object, and each command simply
                // calls the matching private method.
                return new RelayCommand((param) =>
                {
                    Repair();
                });
            }
        }

        public ICommand UninstallCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    Uninstall();
                });
            }
        }

        public ICommand LaunchPdfExtraCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    LaunchPdfExtra();
                });
            }
        }

        private void Uninstall()
        {
            // AppVersion.Get returns a pair: Item1 is passed on as the installed version and Item2
            // as the compatible version.
            var appVersion = AppVersion.Get(MainWindowViewModel.Model.Logger);
            var installedVersion = appVersion.Item1;
            var compatibleVersion = appVersion.Item2;
            // UninstallCore is passed as a delegate and is not called from this method; whether
            // and when it runs depends on PresentOrContinue.
            var presenter = new InstallerCommon.Ui.Dialogs.SubscriptionInfoDialogPresenter("PDFExtra", "com.quarefen.windows.pdfextra", UninstallCore, LocalizationReader, MainWindowViewModel.Model.Logger, installedVersion, compatibleVersion);
            presenter.PresentOrContinue();
        }

        private void UninstallCore()
        {
            DalmeMex.TrackEvent("installer_started", new Dictionary<string, object>() { { "installation_type", "uninstall" } });
            Model.Logger.Log("WelcomePage: Trying to stop office suite service.");
            RunningDocumentsPageViewModel.StopOfficeSuiteService(Model.Logger);
            // The mode is set before running applications are checked, so it is already Uninstall
            // if the flow continues to the next page.
            this.MainWindowViewModel.InstallationMode = InstallationMode.Uninstall;

            var runningApps = RunningDocumentsPageViewModel.GetRunningApps(Model.Logger);
            // With nothing running, the uninstall is planned directly and no further page is
            // shown.
            if (runningApps.Count == 0)
            {
                MainWindowViewModel.PlanAction(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall);
                return;
            }

            // NextStep is a static setting on RunningDocumentsPageViewModel; it records uninstall
            // as the pending action before the page change.
            RunningDocumentsPageViewModel.NextStep = RunningDocumentsPageViewModel.NextStepType.Uninstall;
            MainWindowViewModel.Transition = "Normal";
            NextPage();
        }

        /// <summary>
        /// Follows the same sequence as UninstallCore, using Repair for the mode, the event value
        /// and the planned action, but with no dialog step beforehand.
        /// </summary>
        private void Repair()
        {
            DalmeMex.TrackEvent("installer_started", new Dictionary<string, object>() { { "installation_type", "repair" } });
            Model.Logger.Log("WelcomePage: Trying to stop office suite service.");
            RunningDocumentsPageViewModel.StopOfficeSuiteService(Model.Logger);
            this.MainWindowViewModel.InstallationMode = InstallationMode.Repair;

            var runningApps = RunningDocumentsPageViewModel.GetRunningApps(Model.Logger);

            if (runningApps.Count == 0)
            {
                MainWindowViewModel.PlanAction(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair);
                return;
            }
            RunningDocumentsPageViewModel.NextStep = RunningDocumentsPageViewModel.NextStepType.Repair;
            MainWindowViewModel.Transition = "Normal";
            NextPage();
        }

        /// <summary>
        /// Unlike the finish page version, this starts the application without shutting setup down;
        /// failures, including a null install folder, are only logged.
        /// </summary>
        private void LaunchPdfExtra()
        {
            try
            {
                string installDir = PdfEditorInstallPath.Get();
                var pathToLaunch = Path.Combine(installDir, "PDFExtra.exe");
                Process.Start(pathToLaunch);
            }
            catch (Exception)
            {
                Model.Logger.Log("Failed to start PDF Extra.");
            }
        }
    }
}
