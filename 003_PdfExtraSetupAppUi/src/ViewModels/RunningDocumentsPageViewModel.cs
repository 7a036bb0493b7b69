using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xeam.Base.MVVM;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Utilities;

namespace PdfExtraSetupApp.Ui.ViewModels
{
    /// <summary>
    /// Lists the product's programs that are still running and, once they are closed, resumes the
    /// step that was waiting for them (NextStep).
    /// </summary>
    public class RunningDocumentsPageViewModel : PageViewModel
    {
        /// <summary>
        /// Windows service of the office suite that keeps the product's files open.
        /// </summary>
        private const string OfficeSuiteServiceName = "OfficeSuiteService";

        /// <summary>
        /// How long a stop request is waited for before the setup goes on.
        /// </summary>
        private static readonly TimeSpan ServiceStopTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Process names of the product: the editor and its updater.
        /// </summary>
        private static readonly string[] ProductProcessNames =
        {
            Path.GetFileNameWithoutExtension(Constants.PdfEditorExeName),
            Constants.PdfEditorUpdaterProcessName
        };

        public RunningDocumentsPageViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            Title = LocalizationReader.GetString("RunningDocumentsPage_Title");
            RefreshCommand = new RelayCommand(p => Refresh());
            ContinueCommand = new RelayCommand(p => Continue());
        }

        /// <summary>
        /// The action that waits for the running programs to be closed.
        /// </summary>
        public enum NextStepType
        {
            Install,
            Uninstall,
            Repair
        }

        /// <summary>
        /// Set by the page that sends the user here; Install unless a maintenance action set it.
        /// </summary>
        public static NextStepType NextStep { get; set; }

        /// <summary>
        /// The running programs as last read, one line each.
        /// </summary>
        public ObservableCollection<string> RunningApps { get; } = new ObservableCollection<string>();

        public ICommand RefreshCommand { get; }

        public ICommand ContinueCommand { get; }

        /// <summary>
        /// Stops the office suite's service so that it releases the product's files. A missing
        /// service, a refused stop or a timeout is logged and the setup goes on.
        /// </summary>
        public static void StopOfficeSuiteService(Logger logger)
        {
            try
            {
                using (var service = new ServiceController(OfficeSuiteServiceName))
                {
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        logger.Log($"Service {OfficeSuiteServiceName} is already stopped.");
                        return;
                    }

                    if (service.Status != ServiceControllerStatus.StopPending)
                    {
                        service.Stop();
                    }

                    service.WaitForStatus(ServiceControllerStatus.Stopped, ServiceStopTimeout);
                    logger.Log($"Service {OfficeSuiteServiceName} stopped.");
                }
            }
            catch (Exception e)
            {
                // InvalidOperationException when the service is not installed or cannot be
                // stopped, System.ServiceProcess.TimeoutException when it does not stop in time.
                logger.Log($"Could not stop service {OfficeSuiteServiceName}: {e.Message}", LogType.Warning);
            }
        }

        /// <summary>
        /// The product's running programs, each as its window title or else its file name.
        /// </summary>
        public static List<string> GetRunningApps(Logger logger)
        {
            var runningApps = new List<string>();
            foreach (string processName in ProductProcessNames)
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName(processName))
                    {
                        using (process)
                        {
                            string title = process.MainWindowTitle;
                            runningApps.Add(string.IsNullOrWhiteSpace(title) ? processName + ".exe" : title);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Log($"Could not list the processes named {processName}: {e.Message}", LogType.Warning);
                }
            }

            logger.Log($"Running product programs: {runningApps.Count}.");
            return runningApps;
        }

        /// <summary>
        /// Reads the running programs again.
        /// </summary>
        public void Refresh()
        {
            RunningApps.Clear();
            foreach (string app in GetRunningApps(Model.Logger))
            {
                RunningApps.Add(app);
            }
        }

        /// <summary>
        /// Goes on with NextStep once no program is running; otherwise shows what still runs.
        /// </summary>
        private void Continue()
        {
            Refresh();
            if (RunningApps.Count > 0)
            {
                Model.Logger.Log("RunningDocumentsPage: Programs still running, waiting.");
                return;
            }

            Model.Logger.Log($"RunningDocumentsPage: Continuing with {NextStep}.");
            MainWindowViewModel.Transition = "Normal";
            switch (NextStep)
            {
                case NextStepType.Uninstall:
                    MainWindowViewModel.PlanAction(LaunchAction.Uninstall);
                    break;
                case NextStepType.Repair:
                    MainWindowViewModel.PlanAction(LaunchAction.Repair);
                    break;
                default:
                    // The options page's model holds the chosen install folder.
                    if (InstallWelcomePage.OptionsPageInit != null)
                    {
                        InstallWelcomePage.OptionsPageInit.LaunchInstallation();
                    }
                    else
                    {
                        MainWindowViewModel.PlanAction(LaunchAction.Install);
                    }

                    break;
            }
        }
    }
}
