/*
 * Main installer window that hosts pages inside a templated content presenter, tracks visual
 * states and routes close requests to the current page. When its data context becomes the main
 * window view model, it subscribes to bootstrapper detect and plan events and sets up
 * localization, language, fonts, command-line values and analytics. Detection results flow into
 * IsAnyVersionInstalled, IsOldVersionInstalled, IsMajorUpgrade and burnAction, which the closing
 * logic and the plan handler read later. During an install plan, a related bundle whose registry
 * upgrade code matches is requested absent. Closing behaves differently on the progress page, the
 * finish page and the early pages.
 */
using InstallerCommon.Ui;
using InstallerCommon.Ui.Analytics;
using InstallerCommon.Ui.Dialogs;
using InstallerCommon.Ui.Enums;
using InstallerCommon.Ui.Localization;
using InstallerCommon.Ui.Utils;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using OfficeSuite.TagManager.GoogleAnalytics;
using PdfExtraSetupApp.Ui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xeam.Base.UI;
using Xeam.Base.UI.Controls;

namespace Xeam.VisualInstaller
{
    [Export(typeof(IBootstrapperMainWindow))]
    public partial class MainWindow : ThemedDialog, IBootstrapperMainWindow
    {
        private const string OldPdfExtraProductName = "PDF Extra";
        private const string PdfEditorPackageId = "PdfEditorPackage";
        private const string MessageBoxStylePath = "pack://application:,,,/InstallerCommon.Ui;component/Themes/MessageBoxDialogStyle.xaml";

        /// <summary>
        /// This upgrade code is compared with the one found in the registry for a related bundle
        /// during planning; a match requests that bundle's removal.
        /// </summary>
        private string OfficeSuiteOrOldPdfExtraBundleUpgradeCode = "{D788C626-657B-4957-9701-4B4F4CCC123C}";

        /// <summary>
        /// Set in Bootstrapper_DetectComplete and read by Bootstrapper_PlanRelatedBundle; before
        /// detection completes it holds the enum's default value.
        /// </summary>
        private LaunchAction burnAction;
        private ContentPresenter contentPresenter;
        private Button closeButton;
        private Grid rootGrid;

        // Dependency property to bind visual state
        public static readonly DependencyProperty CurrentVisualStateProperty =
            DependencyProperty.Register(nameof(CurrentVisualState), typeof(string),
                typeof(MainWindow), new PropertyMetadata("DefaultState"));

        /// <summary>
        /// Setting DontEnableSystemDefaultTlsVersions to false lets network calls use the operating
        /// system's default TLS versions, and the static constructor applies it before any window
        /// is created.
        /// </summary>
        static MainWindow()
        {
            // https://learn.microsoft.com/en-us/dotnet/framework/network-programming/tls
            AppContext.SetSwitch("Switch.System.Net.DontEnableSystemDefaultTlsVersions", false);
        }

        public MainWindow()
        {
            InitializeComponent();
        }

        public MainWindow(Theme theme)
            : base(theme)
        {
            InitializeComponent();
        }

        public Window Window => this;

        /// <summary>
        /// Write-only: applying a theme reads ThemeBase and the accent colors at that moment, so
        /// those should be set before Theme.
        /// </summary>
        public Theme Theme { set => SetTheme(value, ThemeBase, AccentColor, AccentContrastColor); }
        public ThemeBase ThemeBase { get; set; }

        public Color? AccentColor { get; set; }

        public Color? AccentContrastColor { get; set; }

        public bool IsDotNetVersionLessThan48 { get; private set; }

        public bool IsOldVersionInstalled { get; private set; }

        public bool IsAnyVersionInstalled { get; private set; }

        public DateTime InstallDateTime { get; private set; }

        /// <summary>
        /// Static, so a value set by one page stays visible to every instance and page for the life
        /// of the process.
        /// </summary>
        public static InstallatorPage NavigatedFrom { get; internal set; }

        public bool IsMajorUpgrade { get; private set; }

        public ILocalizationReader LocalizationReader { get; private set; }

        /// <summary>
        /// Null whenever the data context is not a MainWindowViewModel.
        /// </summary>
        public MainWindowViewModel MainViewModel => DataContext as MainWindowViewModel;

        // Dependency property to get current visual state
        public string CurrentVisualState
        {
            get => (string)GetValue(CurrentVisualStateProperty);
            set => SetValue(CurrentVisualStateProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Any template part that is missing becomes null through the as casts, and its setup
            // step below is skipped.
            contentPresenter = GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
            closeButton = GetTemplateChild("PART_CloseButton") as Button;
            rootGrid = GetTemplateChild("PART_RootGrid") as Grid;

            if (contentPresenter != null)
            {
                // The window's own content is moved into the template's presenter, and
                // OnContentChanged keeps it in step after this.
                contentPresenter.Content = this.Content;
            }

            if (closeButton != null)
            {
                closeButton.Click += CloseButton_Click;
            }

            AttachToVisualStateChanges();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowSurveyIfFinishPage();

                var mainVm = DataContext as MainWindowViewModel;
                mainVm.Model.Logger.Log("Handle close button");
                var currentPageViewModel = mainVm.CurrentPage.DataContext;
                // The close command is found by reflection on the current page's view model. A
                // page with an ICommand named CloseCommand handles the close itself, and Close
                // below is not called.
                PropertyInfo closeCommandProperty = currentPageViewModel.GetType().GetProperty("CloseCommand");
                if (closeCommandProperty != null)
                {
                    mainVm.Model.Logger.Log("Close Command property found");

                    var command = closeCommandProperty.GetValue(currentPageViewModel, null) as ICommand;
                    if (command != null)
                    {
                        mainVm.Model.Logger.Log("Executing close command");
                        command.Execute(null);
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // Ignore and continue to Close(), since we don't know in which state we are.
            }

            // Reached when no close command exists, when it is not an ICommand or when any step
            // threw; Close then goes through OnClosing.
            Close();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // Before the template is applied the presenter is null, and OnApplyTemplate copies the
            // content instead.
            if (contentPresenter != null)
            {
                contentPresenter.Content = newContent;
            }
        }

        internal void GoToState(string state, bool useTransitions = false)
        {
            // Guard to ensure we are in a loaded state with a valid control container and state
            if (rootGrid != null && !string.IsNullOrEmpty(state))
            {
                VisualStateManager.GoToElementState(rootGrid, state, useTransitions);
            }
        }

        private void ShowSurveyIfFinishPage()
        {
            MainWindowViewModel mainVm = DataContext as MainWindowViewModel;
            if (mainVm != null)
            {
                if (mainVm.CurrentPage is FinishPage finishPage)
                {
                    finishPage.ViewModel.ShowSurvey();
                }
            }
        }

        private bool ShouldTrackInstallationCanceling(MainWindowViewModel vm)
        {
            // Only these early pages report a cancel to analytics when the window is closed.
            return vm.CurrentPage is InstallWelcomePage ||
                vm.CurrentPage is PdfExtraSetupApp.Ui.CustomPages.OptionsPage ||
                vm.CurrentPage is PdfExtraSetupApp.Ui.CustomPages.RunningDocumentsPage;
        }

        private void AttachToVisualStateChanges()
        {
            // Attach to VisualState changes
            if (rootGrid != null)
            {
                var visualGroups = VisualStateManager.GetVisualStateGroups(rootGrid);
                if (visualGroups != null && visualGroups.Count > 0)
                {
                    // Only the first visual state group on the root grid is observed, so states in
                    // other groups do not update CurrentVisualState.
                    if (visualGroups[0] is VisualStateGroup visualStateGroup)
                    {
                        visualStateGroup.CurrentStateChanged += (se, ev) =>
                        {
                            // Falls back to DefaultState, the property's registered default, when
                            // no current state is known.
                            CurrentVisualState = visualStateGroup?.CurrentState?.Name ?? "DefaultState";
                        };
                    }
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                // During progress, a cancel request asks for confirmation and keeps the window
                // open unless the answer is Yes.
                if (vm.Canceled && vm.CurrentPage.DataContext is ProgressPageViewModel)
                {
                    var result = CancelConfirmationDlgPresenter.Show(vm);
                    e.Cancel = result != Xeam.Base.UI.DialogResult.Yes;
                }
                else if (vm.CurrentPage is FinishPage finishPage)
                {
                    finishPage.ViewModel.ShowSurvey();
                    // On the finish page the window closes regardless, because the result of
                    // RequestCancel is not used.
                    vm.RequestCancel(false);
                }
                else if (ShouldTrackInstallationCanceling(vm))
                {
                    // The window closes only when RequestCancel(true) returns true, and only then
                    // is the cancel event passed to DalmeMex.TrackEvent.
                    e.Cancel = !vm.RequestCancel(true);

                    if (!e.Cancel)
                    {
                        // The type is derived as follows: with no older related bundle it is new;
                        // with an older bundle plus a major-upgrade MSI it is major_upgrade; with
                        // an older bundle and no major upgrade it is minor_update.
                        var installationType = "new";
                        if (IsOldVersionInstalled)
                        {
                            if (IsMajorUpgrade)
                            {
                                installationType = "major_upgrade";
                            }
                            else
                            {
                                installationType = "minor_update";
                            }
                        }

                        var eventParams = new Dictionary<string, object> {
                            { "installation_type", installationType },
                            { "status", "Cancel" },
                            { "cancel_screen", "initial" },
                        };
                        DalmeMex.TrackEvent("Installation_status", eventParams);
                    }
                }
                else
                {
                    // Only pages outside the three cases above fall through to the base closing
                    // behaviour.
                    base.OnClosing(e);
                }
            }
            else
            {
                base.OnClosing(e);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Setup runs each time the data context is replaced with a MainWindowViewModel, wiring
            // that model's bootstrapper events.
            if (e.Property.Name == "DataContext")
            {
                MainWindowViewModel mainVm = e.NewValue as MainWindowViewModel;
                if (mainVm != null)
                {
                    mainVm.ReadVariableFromBundle("BUILDTYPE");
                    mainVm.Bootstrapper.DetectRelatedMsiPackage += Bootstrapper_DetectRelatedMsiPackage;
                    mainVm.Bootstrapper.DetectRelatedBundle += BootstrapperDetectRelatedBundle;
                    mainVm.Bootstrapper.DetectComplete += Bootstrapper_DetectComplete;
                    mainVm.Bootstrapper.PlanRelatedBundle += Bootstrapper_PlanRelatedBundle;
                    new PhasesMeasure(mainVm, PdfEditorPackageId).Track();

                    LocalizationReader = new LocalizationReader(mainVm);
                    Application.Current.Resources.Add("LocalizationReader", LocalizationReader);

                    var lngManager = new LanguageManager(mainVm.Model, mainVm, Constants.PdfExtraProductName);
                    // The chosen language is passed on so that Japanese font selection matches the
                    // UI language.
                    string language = lngManager.SetLanguage();
                    var japaneseFontSelector = new JapaneseFontSelector();
                    japaneseFontSelector.Initialize(language);
                    var resourceManager = new ResourceManager();
                    resourceManager.Add(MessageBoxStylePath);

                    var commandLineParser = new CommandLineParser();
                    commandLineParser.WriteToBundle(mainVm);

                    var logger = mainVm.Model.Logger;
                    var version = AppVersion.Get(logger);

                    var googleAnalytics = new GoogleAnalyticsConfiguration(
                        Constants.GA4AnalyticsProdId,
                        Constants.GA4AnalyticsProdApiSecret);
                    var ga4Initializer = new GA4Initializer(
                        Constants.PdfExtraProductName,
                        "PdfEditor-Windows-Wpf",
                        "com.quarefen.windows.pdfextra",
                        version,
                        (name, value) =>
                        {
                            mainVm.WriteVariableToBundle(name, value, false);
                        },
                        googleAnalytics,
                        logger);

                    // Started without awaiting, so setup continues while analytics initialization
                    // runs.
                    ga4Initializer.InitAsync();

                    IsDotNetVersionLessThan48 = new DotNetVersion48Detector().IsDotNetVersionLessThan48();
                    InstallDateTime = new InstallDateTimeReader().GetInstallDateTime();
                }
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Each related MSI package event overwrites the flag, so the last one detected decides it.
        /// </summary>
        private void Bootstrapper_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            IsMajorUpgrade = e.Operation == RelatedOperation.MajorUpgrade;
        }

        private void Bootstrapper_PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            OldPdfExtraDetector oldPdfExtraDetector = new OldPdfExtraDetector();
            // Removal is requested only during Install, only when the old product is detected and
            // only when no state was requested for the bundle yet.
            if (burnAction == LaunchAction.Install
                && oldPdfExtraDetector.Detect()
                && e.State == RequestState.None)
            {
                BundleHelper bundleHelper = new BundleHelper();

                // Before the comparison runs, the registry entry must have the DisplayName in
                // Constants.PdfExtra and a non-blank first upgrade code.
                if (bundleHelper.FindBundleUpgradeCode(e.BundleId, Constants.PdfExtra, out string upgradeCode))
                {
                    if (upgradeCode == OfficeSuiteOrOldPdfExtraBundleUpgradeCode)
                    {
                        e.State = RequestState.Absent;
                    }
                }
            }
        }

        private void Bootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Invoke runs the body synchronously on the UI thread, so burnAction is set before
            // this handler returns.
            Dispatcher.Invoke(
            () =>
            {
                burnAction = MainViewModel.StatusInfo.BurnAction;
                if (burnAction == LaunchAction.Install)
                {
                    // The platform check runs only for Install; a mismatch shows a message and
                    // terminates through InstallerTerminator.
                    DetectX64InstallerRunningOnX86OperatingSystem();
                }
            });
        }

        private void BootstrapperDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // Any related bundle counts as installed, but only a major upgrade or a minor update
            // marks an old version.
            IsAnyVersionInstalled = true;
            if (e.Operation == RelatedOperation.MajorUpgrade || e.Operation == RelatedOperation.MinorUpdate)
            {
                IsOldVersionInstalled = true;
                // BeginInvoke queues the platform check on the UI thread without blocking the
                // bootstrapper callback.
                Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        string platform = MainViewModel.ReadVariableFromBundle("PLATFORM");
                        new InstallerMixedPlatforms().TerminateIfMixedPlatforms(platform, Constants.PdfExtra, "PdfExtraSetupMessage", Constants.PdfExtraProductName, MainViewModel);
                    }));
            }
        }

        private void DetectX64InstallerRunningOnX86OperatingSystem()
        {
            var detector = new X64InstallerOnX86OSDetector();
            string platform = MainViewModel.ReadVariableFromBundle("PLATFORM");
            if (detector.Detect(platform))
            {
                InstallerTerminator.ShowMessageAndTerminate(MainViewModel, Constants.PdfExtra, "X64InstallNotAllowedOnX86OS", "PdfExtraSetupMessage");
            }
        }
    }
}
