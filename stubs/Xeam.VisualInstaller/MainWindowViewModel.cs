// Stand-in for the installer host's window model (Xeam.VisualInstaller): joins the Burn engine's events, the bundle variables and the pages.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xeam.VisualInstaller.Data;
using Xeam.VisualInstaller.Localization;
using Xeam.VisualInstaller.Status;
using Xeam.VisualInstaller.Utilities;

namespace Xeam.VisualInstaller
{
    /// <summary>
    /// The host's settings for the pages: which pages run, in which order, per kind of run.
    /// </summary>
    public class BootstrapperModel
    {
        public BootstrapperModel(Logger logger)
        {
            Logger = logger;
        }

        public Logger Logger { get; }

        public HostConfiguration Configuration { get; } = new HostConfiguration();

        public class HostConfiguration
        {
            public UiConfiguration UI { get; } = new UiConfiguration();
        }

        public class UiConfiguration
        {
            public PagesConfiguration Pages { get; } = new PagesConfiguration();

            /// <summary>
            /// Page names in order, keyed by "Install", "Maintenance", "Layout" or "NewerVersion".
            /// </summary>
            public Dictionary<string, string[]> PageSequences { get; } = new Dictionary<string, string[]>();
        }

        public class PagesConfiguration
        {
            public InstallWelcomeConfiguration InstallWelcome { get; } = new InstallWelcomeConfiguration();
        }

        public class InstallWelcomeConfiguration
        {
            public bool ShowInstallDirSelection { get; set; } = true;
        }
    }

    /// <summary>
    /// Shows the pages of the current sequence one after another.
    /// </summary>
    public class PageStateMachine
    {
        private readonly MainWindowViewModel mainViewModel;
        private readonly List<IBootstrapperPage> pages = new List<IBootstrapperPage>();
        private readonly HashSet<IBootstrapperPage> initialized = new HashSet<IBootstrapperPage>();
        private string[] sequence = new string[0];
        private IBootstrapperPage current;

        public PageStateMachine(MainWindowViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Makes a page the host imported available by name; it is initialized once detection is
        /// done, before it is first shown or run unattended.
        /// </summary>
        public void Register(IBootstrapperPage page)
        {
            page.LocalizedPageName = mainViewModel.LocalizationReader.GetString(page.LocalizedPageNameId);
            pages.Add(page);
        }

        /// <summary>
        /// Runs the given sequence from its first page that agrees to be shown.
        /// </summary>
        public void Start(string[] pageNames)
        {
            sequence = pageNames;
            ShowFrom(0);
        }

        /// <summary>
        /// Shows the named page; when it declines, the next page of the sequence is shown.
        /// </summary>
        public void SetPage(string pageName, string transition)
        {
            mainViewModel.Transition = transition;
            IBootstrapperPage page = pages.FirstOrDefault(p => p.PageName == pageName);
            if (page == null)
            {
                mainViewModel.Model.Logger.Log($"No page named {pageName}.", LogType.Error);
            }
            else if (!TryShow(page))
            {
                ShowFrom(Array.IndexOf(sequence, pageName) + 1);
            }
        }

        /// <summary>
        /// Moves to the page after the current one in the sequence.
        /// </summary>
        public void NextPage()
        {
            ShowFrom(Array.IndexOf(sequence, current?.PageName) + 1);
        }

        /// <summary>
        /// Runs the sequence without showing it; stops at the first page that returns false.
        /// </summary>
        public bool RunUnattended(string[] pageNames, bool silent)
        {
            sequence = pageNames;
            foreach (IBootstrapperPage page in sequence.Select(n => pages.FirstOrDefault(p => p.PageName == n)).Where(p => p != null))
            {
                InitializeOnce(page);
                if (!(silent ? page.OnSilentInstall() : page.OnPassiveInstall()))
                {
                    return false;
                }
            }

            return true;
        }

        private void ShowFrom(int index)
        {
            for (int i = Math.Max(index, 0); i < sequence.Length; i++)
            {
                IBootstrapperPage page = pages.FirstOrDefault(p => p.PageName == sequence[i]);
                if (page != null && TryShow(page))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the page when it wants to be shown. True when the walk ends here: the page is
        /// shown, or it moved on by itself (e.g. planned from OnBeforeShowPage).
        /// </summary>
        private bool TryShow(IBootstrapperPage page)
        {
            IBootstrapperPage before = current;
            InitializeOnce(page);
            if (page.OnBeforeShowPage())
            {
                Show(page);
                return true;
            }

            return current != before;
        }

        private void InitializeOnce(IBootstrapperPage page)
        {
            if (initialized.Add(page))
            {
                page.Initialize(mainViewModel);
            }
        }

        private void Show(IBootstrapperPage page)
        {
            current = page;
            mainViewModel.CurrentPage = page.Page;
        }
    }

    /// <summary>
    /// State of one setup run: engine, bundle variables, mode, packages, pages and cancel.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        private const string BundleDataFile = "BootstrapperApplicationData.xml";
        private const string ProgressPageName = "Progress";
        private readonly Dictionary<string, string> bundleVariables = new Dictionary<string, string>();

        /// <summary>
        /// Set while no plan or apply runs.
        /// </summary>
        private readonly ManualResetEventSlim applyDone = new ManualResetEventSlim(true);
        private FrameworkElement currentPage;
        private bool isInstalled;
        private bool isNewerVersionInstalled;
        private Display display = Display.Full;

        public MainWindowViewModel(BootstrapperApplication bootstrapper, Window mainWindow, BootstrapperModel model)
        {
            Bootstrapper = bootstrapper;
            MainWindow = mainWindow;
            Model = model;
            PageStateMachine = new PageStateMachine(this);
            LoadPackages(Path.Combine(Path.GetDirectoryName(typeof(MainWindowViewModel).Assembly.Location), BundleDataFile));

            Bootstrapper.DetectBegin += (s, e) => isInstalled = e.Installed;
            Bootstrapper.DetectRelatedBundle += (s, e) => isNewerVersionInstalled |= e.Operation == RelatedOperation.Downgrade;
            Bootstrapper.DetectPackageComplete += Bootstrapper_DetectPackageComplete;
            // A fresh install starts with every feature checked; an installed bundle with those it has.
            Bootstrapper.DetectMsiFeature += (s, e) => MainWindow.Dispatcher.Invoke(() => FeatureModel.Features.Add(new FeatureItem(e.FeatureId, !isInstalled || e.State == FeatureState.Local)));
            Bootstrapper.PlanMsiFeature += (s, e) => e.State = FeatureModel.IsSelected(e.FeatureId, e.State == FeatureState.Local) ? FeatureState.Local : FeatureState.Absent;
            Bootstrapper.DetectComplete += (s, e) => MainWindow.Dispatcher.Invoke(Start);
            Bootstrapper.PlanComplete += Bootstrapper_PlanComplete;
            Bootstrapper.Progress += (s, e) => e.Result = StopsEngine ? Result.Cancel : e.Result;
            Bootstrapper.CachePackageComplete += (s, e) => e.Result = StopsEngine ? Result.Cancel : e.Result;
            Bootstrapper.ExecutePackageComplete += (s, e) => e.Result = StopsEngine ? Result.Cancel : e.Result;
            Bootstrapper.CacheAcquireProgress += (s, e) => e.Result = StopsEngine ? Result.Cancel : e.Result;
            Bootstrapper.ExecuteProgress += (s, e) => e.Result = StopsEngine ? Result.Cancel : e.Result;
            Bootstrapper.Error += Bootstrapper_Error;
            Bootstrapper.ApplyComplete += Bootstrapper_ApplyComplete;
            MainWindow.Closing += MainWindow_Closing;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the name of each bundle variable a page writes, so that every page showing it follows.
        /// </summary>
        internal event Action<string> VariableWritten;

        public BootstrapperApplication Bootstrapper { get; }

        public BootstrapperModel Model { get; }

        public Window MainWindow { get; }

        public LocalizationReader LocalizationReader { get; } = new LocalizationReader();

        public StatusInfo StatusInfo { get; } = new StatusInfo();

        public PageStateMachine PageStateMachine { get; }

        public FeatureModel FeatureModel { get; } = new FeatureModel();

        public InstallationMode InstallationMode { get; set; }

        public string Transition { get; set; } = "Normal";

        public bool Canceled { get; internal set; }

        /// <summary>
        /// Set while the user is asked whether to cancel the running apply.
        /// </summary>
        internal bool IsConfirmingCancel { get; set; }

        public bool IsFeatureSelectionEnabled => FeatureModel.Features.Count > 0;

        /// <summary>
        /// The page element shown in the window.
        /// </summary>
        public FrameworkElement CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                currentPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentPage)));
            }
        }

        private bool HasEngine => Bootstrapper.Engine != null;

        /// <summary>
        /// The engine is answered Cancel once the run is canceled, but not while the user is asked.
        /// </summary>
        private bool StopsEngine => Canceled && !IsConfirmingCancel;

        private bool IsSilent => display == Display.None || display == Display.Embedded;

        private bool IsUnattended => IsSilent || display == Display.Passive;

        /// <summary>
        /// Picks the mode from the launch action and what detection found, then shows the pages
        /// of that mode, or runs them unattended when the command asks for no UI.
        /// </summary>
        public void Start()
        {
            StatusInfo.BurnAction = HasEngine ? Bootstrapper.Command.Action : LaunchAction.Install;
            string sequence;
            if (StatusInfo.BurnAction == LaunchAction.Layout)
            {
                InstallationMode = InstallationMode.Layout;
                sequence = "Layout";
            }
            else if (isNewerVersionInstalled)
            {
                sequence = "NewerVersion";
            }
            else if (isInstalled)
            {
                InstallationMode = InstallationMode.Maintenance;
                sequence = "Maintenance";
            }
            else
            {
                InstallationMode = InstallationMode.Install;
                sequence = "Install";
            }

            Model.Configuration.UI.PageSequences.TryGetValue(sequence, out string[] pageNames);
            display = HasEngine ? Bootstrapper.Command.Display : Display.Full;
            if (IsUnattended)
            {
                // The pages before the progress page run unattended; after the apply, the finish
                // page does. A sequence without a progress page plans nothing.
                string[] beforeProgress = (pageNames ?? new string[0]).TakeWhile(n => n != ProgressPageName).ToArray();
                if (PageStateMachine.RunUnattended(beforeProgress, IsSilent) && pageNames?.Contains(ProgressPageName) == true)
                {
                    PlanAction(StatusInfo.BurnAction);
                }
                else
                {
                    End();
                }

                return;
            }

            PageStateMachine.Start(pageNames ?? new string[0]);
        }

        /// <summary>
        /// Asks the user to confirm when askUser is set; a confirmed cancel makes the engine stop at
        /// its next callback, or ends the setup when no apply runs. Returns whether the run is
        /// canceled.
        /// </summary>
        public bool RequestCancel(bool askUser = true)
        {
            if (askUser && MessageBox.Show(MainWindow, LocalizationReader.GetString("CancelConfirmationText"), MainWindow.Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return false;
            }

            Canceled = true;
            if (askUser && applyDone.IsSet)
            {
                End();
            }

            return true;
        }

        /// <summary>
        /// Returns once no plan or apply runs, so that the host quits the engine with the run's
        /// result.
        /// </summary>
        public void WaitForApplyComplete()
        {
            applyDone.Wait();
        }

        public string ReadVariableFromBundle(string name)
        {
            if (HasEngine && Bootstrapper.Engine.StringVariables.Contains(name))
            {
                return Bootstrapper.Engine.StringVariables[name];
            }

            return bundleVariables.TryGetValue(name, out string value) ? value : string.Empty;
        }

        /// <summary>
        /// Stores the value in the table and, with an engine, in the bundle; a formatted value has
        /// its [Variable] references resolved by the engine first.
        /// </summary>
        public void WriteVariableToBundle(string name, string value, bool formatted)
        {
            if (HasEngine)
            {
                Bootstrapper.Engine.StringVariables[name] = formatted ? Bootstrapper.Engine.FormatString(value) : value;
            }

            bundleVariables[name] = value;
            VariableWritten?.Invoke(name);
        }

        /// <summary>
        /// Takes the mode the action stands for, asks the engine to plan the action (apply follows
        /// when planning completes) and shows the progress page.
        /// </summary>
        public void PlanAction(LaunchAction action)
        {
            Model.Logger.Log($"Planning {action}.");
            StatusInfo.BurnAction = action;
            InstallationMode = action == LaunchAction.Install ? InstallationMode.Install
                : action == LaunchAction.Uninstall ? InstallationMode.Uninstall
                : action == LaunchAction.Repair ? InstallationMode.Repair
                : InstallationMode;
            if (HasEngine)
            {
                applyDone.Reset();
                Bootstrapper.Engine.Plan(action);
            }

            PageStateMachine.SetPage(ProgressPageName, Transition);
        }

        /// <summary>
        /// The window hands on a close (Alt+F4, the system menu) when no cancel is underway. On the
        /// progress page it runs as the page's close button: the question, and Cancel after Yes.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (CurrentPage?.DataContext is ProgressPageViewModel progress)
            {
                e.Cancel = true;
                MainWindow.Dispatcher.BeginInvoke((Action)(() => progress.CloseCommand.Execute(null)));
            }
        }

        private void Bootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            Package package = StatusInfo.GetPackageById(e.PackageId);
            if (package == null)
            {
                package = new Package { PackageId = e.PackageId, DisplayName = e.PackageId };
                StatusInfo.Packages.Add(package);
            }

            package.InitialState = e.State;
        }

        private void Bootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0 && !StopsEngine)
            {
                MainWindow.Dispatcher.Invoke(() => Bootstrapper.Engine.Apply(new WindowInteropHelper(MainWindow).Handle));
            }
            else
            {
                Finish(e.Status, null);
            }
        }

        private void Bootstrapper_Error(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            Package package = StatusInfo.GetPackageById(e.PackageId);
            if (package != null)
            {
                package.InstallResult.ErrorMessage = e.ErrorMessage;
            }

            StatusInfo.FinalResult.PackageId = e.PackageId;
            e.Result = StopsEngine ? Result.Cancel : Result.None;
        }

        private void Bootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            Finish(e.Status, StatusInfo.FinalResult.PackageId);
        }

        /// <summary>
        /// Records the engine's result and shows the finish page (a canceled run has its titles), or
        /// the error page on a failure; an unattended run has the page run unattended, then ends.
        /// </summary>
        private void Finish(int status, string packageId)
        {
            StatusInfo.FinalResult.ErrorCode = status;
            StatusInfo.FinalResult.PackageId = packageId;
            StatusInfo.FinalResult.Result = status >= 0 ? InstallationResult.Success : InstallationResult.Failed;
            string page = StatusInfo.FinalResult.Result == InstallationResult.Failed && !Canceled ? "FinishError" : "Finish";
            MainWindow.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (IsUnattended)
                {
                    PageStateMachine.RunUnattended(new[] { page }, IsSilent);
                    End();
                }
                else
                {
                    PageStateMachine.SetPage(page, Transition);
                }
            }));
            applyDone.Set();
        }

        /// <summary>
        /// Ends the setup: the window's dispatcher stops, and with it the host's run.
        /// </summary>
        private void End()
        {
            MainWindow.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }

        /// <summary>
        /// Reads package names and sizes from the bundle's data file beside the host, if there is one.
        /// </summary>
        private void LoadPackages(string dataFile)
        {
            if (!File.Exists(dataFile))
            {
                return;
            }

            foreach (XElement element in XDocument.Load(dataFile).Root.Elements().Where(x => x.Name.LocalName == "WixPackageProperties"))
            {
                var package = new Package
                {
                    PackageId = (string)element.Attribute("Package"),
                    DisplayName = (string)element.Attribute("DisplayName"),
                    PackageSize = (ulong?)element.Attribute("PackageSize") ?? 0
                };
                package.RequiredInstallSize.TotalMaxSize = (ulong?)element.Attribute("InstalledSize") ?? 0;
                StatusInfo.Packages.Add(package);
            }
        }
    }
}
