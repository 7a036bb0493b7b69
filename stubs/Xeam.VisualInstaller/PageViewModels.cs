// Stand-in for the installer host's page view models (Xeam.VisualInstaller): the base the plug-in's pages build on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xeam.Base.MVVM;
using Xeam.VisualInstaller.Data;
using Xeam.VisualInstaller.Localization;
using Xeam.VisualInstaller.Status;
using Xeam.VisualInstaller.Utilities;

namespace Xeam.VisualInstaller
{
    /// <summary>
    /// Shared part of every page's view model: the window model, property storage, bundle
    /// variables and the close and next commands.
    /// </summary>
    public abstract class PageViewModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        protected PageViewModel(MainWindowViewModel mainWindowViewModel)
        {
            MainWindowViewModel = mainWindowViewModel;
            CloseCommand = new RelayCommand(p => Close());
            NextCommand = new RelayCommand(p => NextPage());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MainWindowViewModel MainWindowViewModel { get; }

        public BootstrapperModel Model => MainWindowViewModel.Model;

        public LocalizationReader LocalizationReader => MainWindowViewModel.LocalizationReader;

        public InstallationMode InstallationMode => MainWindowViewModel.InstallationMode;

        public string Title
        {
            get { return GetValue(() => Title); }
            set { SetValue(() => Title, value); }
        }

        public ICommand CloseCommand { get; }

        public ICommand NextCommand { get; }

        /// <summary>
        /// Called by the host for a run without UI; false stops the run.
        /// </summary>
        public virtual bool OnSilentMode()
        {
            return true;
        }

        /// <summary>
        /// Called by the host for a run with progress only; false stops the run.
        /// </summary>
        public virtual bool OnPassiveMode()
        {
            return true;
        }

        public void NextPage()
        {
            MainWindowViewModel.PageStateMachine.NextPage();
        }

        protected virtual void Close()
        {
            MainWindowViewModel.MainWindow.Close();
        }

        protected T GetValue<T>(Expression<Func<T>> property)
        {
            return values.TryGetValue(GetName(property), out object value) ? (T)value : default;
        }

        protected void SetValue<T>(Expression<Func<T>> property, T value)
        {
            string name = GetName(property);
            values[name] = value;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected string ReadVariableFromBundle(string name)
        {
            return MainWindowViewModel.ReadVariableFromBundle(name);
        }

        protected void WriteVariableToBundle(string name, string value)
        {
            MainWindowViewModel.WriteVariableToBundle(name, value, false);
        }

        private static string GetName<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }

    /// <summary>
    /// Install welcome: the install folder, checked as it changes, and the start of the install.
    /// </summary>
    public class InstallWelcomePageViewModel : PageViewModel
    {
        public const string InstallFolderVariable = "InstallFolder";

        public InstallWelcomePageViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
            ValidateInstallDir();
            mainWindowViewModel.VariableWritten += name =>
            {
                if (name == InstallFolderVariable)
                {
                    OnPropertyChanged(nameof(InstallDir));
                    ValidateInstallDir();
                }
            };
        }

        public string ButtonPreviousText
        {
            get { return GetValue(() => ButtonPreviousText); }
            set { SetValue(() => ButtonPreviousText, value); }
        }

        /// <summary>
        /// The bundle's install folder, so every page that shows it shows the same one and checks
        /// it when any page changes it.
        /// </summary>
        public string InstallDir
        {
            get
            {
                return ReadVariableFromBundle(InstallFolderVariable);
            }
            set
            {
                WriteVariableToBundle(InstallFolderVariable, value);
            }
        }

        public string PathValidationError
        {
            get { return GetValue(() => PathValidationError); }
            private set { SetValue(() => PathValidationError, value); }
        }

        /// <summary>
        /// Plans the install into the bundle's install folder.
        /// </summary>
        public void LaunchInstallation()
        {
            MainWindowViewModel.PlanAction(LaunchAction.Install);
        }

        private void ValidateInstallDir()
        {
            PathValidationError = LittleHelpers.IsValidInstallPath(InstallDir, Environment.GetFolderPath(Environment.SpecialFolder.Windows))
                ? string.Empty
                : LocalizationReader.GetString("ErrorMessage_InvalidPath");
        }
    }

    /// <summary>
    /// Maintenance welcome; hidden when the engine was started to uninstall.
    /// </summary>
    public class MaintenanceWelcomePageViewModel : PageViewModel
    {
        public MaintenanceWelcomePageViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
        }

        public bool IsPageVisible => MainWindowViewModel.StatusInfo.BurnAction != LaunchAction.Uninstall;
    }

    /// <summary>
    /// Finish page with a title and a subtitle.
    /// </summary>
    public class FinishPageViewModel : PageViewModel
    {
        public FinishPageViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
            if (mainWindowViewModel.Canceled)
            {
                Title = LocalizationReader.GetString("FinishPage_SetupCanceledTitle");
            }
        }

        public string Subtitle
        {
            get { return GetValue(() => Subtitle); }
            set { SetValue(() => Subtitle, value); }
        }

        /// <summary>
        /// Marks the run canceled before the window closes, as the window's own closing of the
        /// finish page does, so that the closing finds the page's work done.
        /// </summary>
        protected override void Close()
        {
            MainWindowViewModel.RequestCancel(false);
            base.Close();
        }
    }

    /// <summary>
    /// Layout welcome: copies the bundle to the chosen folder.
    /// </summary>
    public class LayoutWelcomePageViewModel : PageViewModel
    {
        public LayoutWelcomePageViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
            LayoutDirectory = ReadVariableFromBundle("WixBundleLayoutDirectory");
            LayoutCommand = new RelayCommand(p =>
            {
                WriteVariableToBundle("WixBundleLayoutDirectory", LayoutDirectory);
                MainWindowViewModel.PlanAction(LaunchAction.Layout);
            });
        }

        public string LayoutDirectory
        {
            get { return GetValue(() => LayoutDirectory); }
            set { SetValue(() => LayoutDirectory, value); }
        }

        public ICommand LayoutCommand { get; }
    }

    /// <summary>
    /// Shown when a newer version is installed; the only way on is to close.
    /// </summary>
    public class NewerVersionInstalledPageViewModel : PageViewModel
    {
        public NewerVersionInstalledPageViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
        }
    }

    /// <summary>
    /// Install folder selection on its own page.
    /// </summary>
    public class PathSelectionPageViewModel : InstallWelcomePageViewModel
    {
        public PathSelectionPageViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
        }
    }

    /// <summary>
    /// Progress of the apply phase; closing asks to cancel the run.
    /// </summary>
    public class ProgressPageViewModel : PageViewModel
    {
        public ProgressPageViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
            mainWindowViewModel.Bootstrapper.CacheAcquireProgress += (s, e) => Progress = e.OverallPercentage;
            mainWindowViewModel.Bootstrapper.ExecuteProgress += (s, e) => Progress = e.OverallPercentage;
        }

        public int Progress
        {
            get { return GetValue(() => Progress); }
            private set { SetValue(() => Progress, value); }
        }

        /// <summary>
        /// The window asks for confirmation while closing a canceled run; the engine is told only
        /// after Yes, and when the user keeps the window open, the run goes on.
        /// </summary>
        protected override void Close()
        {
            MainWindowViewModel.IsConfirmingCancel = true;
            MainWindowViewModel.Canceled = true;
            base.Close();
            MainWindowViewModel.Canceled = !MainWindowViewModel.MainWindow.IsVisible;
            MainWindowViewModel.IsConfirmingCancel = false;
        }
    }

    /// <summary>
    /// Feature selection: the tree binds to FeatureModel.
    /// </summary>
    public class FeatureSelectionPageViewModel : PageViewModel
    {
        public FeatureSelectionPageViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
        }

        public FeatureModel FeatureModel => MainWindowViewModel.FeatureModel;
    }

    /// <summary>
    /// Checks the system requirements; Next is enabled when they are met, Refresh when not.
    /// </summary>
    public class SystemValidationPageViewModel : PageViewModel
    {
        private static readonly Version MinimumWindowsVersion = new Version(6, 1);

        /// <summary>
        /// The check runs from the window's dispatcher, so its result reaches the page that has
        /// just subscribed to PropertyChanged.
        /// </summary>
        public SystemValidationPageViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
            mainWindowViewModel.MainWindow.Dispatcher.BeginInvoke((Action)Validate);
        }

        public string ButtonCancelText
        {
            get { return GetValue(() => ButtonCancelText); }
            set { SetValue(() => ButtonCancelText, value); }
        }

        public bool NextEnabled
        {
            get { return GetValue(() => NextEnabled); }
            private set { SetValue(() => NextEnabled, value); }
        }

        public bool RefreshButtonEnabled
        {
            get { return GetValue(() => RefreshButtonEnabled); }
            private set { SetValue(() => RefreshButtonEnabled, value); }
        }

        private void Validate()
        {
            bool valid = Environment.OSVersion.Version >= MinimumWindowsVersion && Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            RefreshButtonEnabled = !valid;
            NextEnabled = valid;
        }
    }
}
