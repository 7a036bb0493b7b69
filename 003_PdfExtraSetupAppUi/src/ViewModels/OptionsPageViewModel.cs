/*
 * View model for the install options page. It keeps shortcut and file association choices as
 * bundle variables, validates the chosen install folder with the disk space calculator and a free
 * space check, and either starts the install or returns to the welcome page. The constructor
 * computes the package size before the first validation. A PropertyChanged handler re-validates
 * whenever InstallDir or the base PathValidationError changes, and InstallPathError picks the
 * message to show. InstallPath and PackageSize are static, so every instance shares them and they
 * hold whatever was last set. Sizes are summed from package states and formatted through localized
 * MB or GB templates.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Resources;
using Xeam.VisualInstaller.Status;
using Xeam.Base.MVVM;
using System.Linq.Expressions;
using Xeam.VisualInstaller.Utilities;

namespace PdfExtraSetupApp.Ui.ViewModels
{
    public class OptionsPageViewModel : InstallWelcomePageViewModel
    {
        /// <summary>
        /// Package ID that CalculateOfficeSuitePackageSize matches.
        /// </summary>
        internal const string OfficeSuitePackageId = "OfficeSuitePackage";

        RelayCommand _installCommand;
        RelayCommand _backCommand;
        /// <summary>
        /// Backing field of IsAbleToInstall. It is public, so writing to it directly skips the
        /// change notification.
        /// </summary>
        public bool isInstallEnabled;

        /// <summary>
        /// Set by ValidatePathsInternal; InstallPathError reads it to choose the not-enough-space
        /// message.
        /// </summary>
        bool isDriveSpaceOverflow;

        public OptionsPageViewModel() : this(null)
        {
            InitCommands();
        }

        /// <summary>
        /// Windows 8 reports version 6.2, and IsWindowsVersionLessThan8 compares the running OS
        /// version against this value on every read.
        /// </summary>
        readonly Version Windows8Version = new Version(6, 2);

        public OptionsPageViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            // Order matters here. PackageSize must be computed before ValidatePathsInternal, which
            // checks InstallDir against it. The handler is attached last, so these initial
            // assignments do not trigger re-validation.
            InitCommands();
            InitStrings();
            NextButtonEnabled = true;
            // These setters write into bundle variables, so both shortcut choices start out as on.
            OnDesktopChecked = true;
            InStartMenuChecked = true;
            InstallPath = InstallDir;
            PackageSize = CalculatePackageSizes();
            IsInstallPathValid = ValidatePathsInternal();

            PropertyChanged += OptionsPageViewModel_PropertyChanged;
        }

        /// <summary>
        /// Gets the NextButtonText property.
        /// </summary>
        public string NextButtonText
        {
            get
            {
                return GetValue(() => NextButtonText);
            }

            set
            {
                SetValue(() => NextButtonText, value);
            }
        }

        public static bool IsInstallEnabled { get; set; }
        public bool IsAbleToInstall
        {
            get
            {
                return isInstallEnabled;
            }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (isInstallEnabled != value)
                {
                    isInstallEnabled = value;
                    OnPropertyChanged(nameof(IsAbleToInstall));
                }
            }
        }
        /// <summary>
        /// Static: shared by all instances and updated in the constructor and whenever InstallDir
        /// changes.
        /// </summary>
        public static string InstallPath { get; private set; }

        /// <summary>
        /// Static byte total from CalculatePackageSizes, set only in the constructor.
        /// </summary>
        public static ulong PackageSize { get; private set; }

        /// <summary>
        /// Text for checkbox for Desktop shortcuts
        /// </summary>
        public string DesktopShortcutsText
        {
            get
            {
                return GetValue(() => DesktopShortcutsText);
            }

            set
            {
                SetValue(() => DesktopShortcutsText, value);
            }
        }

        public bool IsInstallPathValid
        {
            get
            {
                return GetValue(() => IsInstallPathValid);
            }

            private set
            {
                // InstallPathError is derived from this flag, so its change is announced as well.
                SetValue(() => IsInstallPathValid, value);
                OnPropertyChanged(nameof(InstallPathError));
            }
        }

        public string InstallPathError
        {
            get
            {
                string error = string.Empty;

                // Message priority is an empty folder first, then insufficient space, then the
                // base class path error; a valid path yields an empty string.
                if (!IsInstallPathValid)
                {
                    if (string.IsNullOrWhiteSpace(InstallDir))
                    {
                        error = LocalizationReader.GetString(nameof(InstallerCommon.Ui.Resources.LocalizationConstants.ErrorMessage_InvalidPath_EmptyPath));
                    }
                    else if (isDriveSpaceOverflow)
                    {
                        error = LocalizationReader.GetString(nameof(Xeam.VisualInstaller.Resources.LocalizationConstants.ErrorMessage_NotEnoughSpace));
                    }
                    else
                    {
                        error = PathValidationError;
                    }
                }

                return error;
            }
        }

        public string RequiredSize
        {
            get
            {
                return GetValue(() => RequiredSize);
            }

            set
            {
                SetValue(() => RequiredSize, value);
            }
        }

        public string SubTitle
        {
            get
            {
                return GetValue(() => SubTitle);
            }

            set
            {
                SetValue(() => SubTitle, value);
            }
        }

        public bool NextButtonEnabled
        {
            get
            {
                return GetValue(() => NextButtonEnabled);
            }

            set
            {
                SetValue(() => NextButtonEnabled, value);
            }
        }

        public bool OnDesktopChecked
        {
            // Any non-empty bundle value counts as checked; the setter writes 1 or an empty
            // string.
            get { return !string.IsNullOrEmpty(ReadVariableFromBundle(BundleVariables.CreateDesktopShorcutsVar)); }

            set
            {
                WriteVariableToBundle(BundleVariables.CreateDesktopShorcutsVar, value ? "1" : "");
                OnPropertyChanged(nameof(this.OnDesktopChecked));
            }
        }

        public bool InStartMenuChecked
        {
            get { return !string.IsNullOrEmpty(ReadVariableFromBundle(BundleVariables.CreateStartMenuShortcutsVar)); }

            set
            {
                WriteVariableToBundle(BundleVariables.CreateStartMenuShortcutsVar, value ? "1" : "");
                OnPropertyChanged(nameof(InStartMenuChecked));
            }

        }

        /// <summary>
        /// Gets the descriptive text displayed
        /// in the Options Page related to the openning of PDF Extra files bye default.
        /// </summary>
        public string OpenFilesByDefaultText
        {
            get
            {
                return GetValue(() => OpenFilesByDefaultText);
            }

            set
            {
                SetValue(() => OpenFilesByDefaultText, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current version of Windows 
        /// is lower than Windows 8 at the moment of invocation.
        /// </summary>
        public bool IsWindowsVersionLessThan8
        {
            get { return System.Environment.OSVersion.Version < Windows8Version; }
        }

        /// <summary>
        /// Gets or sets whether the installed application will be associated
        /// with the MS file types.
        /// </summary>
        public bool OpenMSFilesChecked
        {
            get
            {
                string openMSFilesRequired = ReadVariableFromBundle(BundleVariables.MSFilesAssociation);
                // Only the exact value 1 counts as checked, and false is stored as 0, whereas the
                // shortcut flags store an empty string.
                return "1".Equals(openMSFilesRequired);
            }

            set
            {
                WriteVariableToBundle(BundleVariables.MSFilesAssociation, value ? "1" : "0");
                OnPropertyChanged(nameof(OpenMSFilesChecked));
            }
        }

        public ICommand BackCommand
        {
            get { return this._backCommand; }
        }

        public ICommand InstallCommand
        {
            get { return this._installCommand; }
        }

        string GetRequiredSize()
        {
            ulong totalSize = CalculatePackageSizes();
            // When every package is already present the sum is zero, so the size of the present
            // office suite package is shown instead; if that is also zero, the text stays empty.
            if (totalSize == 0)
            {
                totalSize = CalculateOfficeSuitePackageSize();
            }

            return GetTotalRequiredSizeString(totalSize);
        }

        internal void InitStrings()
        {
            Title = LocalizationReader.GetString("PdfExtra_WelcomePageTitle");
            SubTitle = LocalizationReader.GetString("PdfExtra_WelcomePageDescription");
            DesktopShortcutsText = LocalizationReader.GetString("DesktopShortcutsText");
            ButtonPreviousText = LocalizationReader.GetString("Button_Previous");
            NextButtonText = LocalizationReader.GetString("InstallOptionsPage_InstallButtonText");
            OpenFilesByDefaultText = LocalizationReader.GetString("PdfExtraOptionsPage_OpenFilesByDefault");
            // RequiredSize recalculates the package sizes on its own and does not read the
            // PackageSize property.
            RequiredSize = GetRequiredSize();
        }

        private void InitCommands()
        {
            _installCommand = new RelayCommand((param) =>
            {
                Install();
            });
            _backCommand = new RelayCommand((param) =>
            {
                GoBack();
            });
        }

        private void GoBack()
        {
            Model.Logger.Log("OptionsPage: Returning to welcome page");
            // Switches the page state machine to InstallWelcome with the Normal transition.
            MainWindowViewModel.PageStateMachine.SetPage("InstallWelcome", "Normal");
        }

        private void Install()
        {
            // The EULA is accepted and the mode is set first, so both are in place whichever
            // branch follows.
            InstallerCommon.Ui.EulaAccepter.AcceptEula(this);
            MainWindowViewModel.InstallationMode = InstallationMode.Install;

            Model.Logger.Log("WelcomePage: Trying to stop office suite service.");
            RunningDocumentsPageViewModel.StopOfficeSuiteService(Model.Logger);

            var runningApps = RunningDocumentsPageViewModel.GetRunningApps(Model.Logger);

            // With no running applications, installation starts at once; otherwise the next page
            // is shown first.
            if (runningApps.Count == 0)
            {
                LaunchInstallation();
                return;
            }

            MainWindowViewModel.Transition = "Normal";
            NextPage();
        }

        private void OptionsPageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // InstallPath follows InstallDir. A blank folder is marked invalid without calling the
            // validator, and the overflow flag is cleared so that InstallPathError shows the
            // empty-path message.
            if (e.PropertyName == nameof(InstallDir))
            {
                InstallPath = InstallDir;
                if (string.IsNullOrWhiteSpace(InstallDir))
                {
                    isDriveSpaceOverflow = false;
                    IsInstallPathValid = false;
                }
                else
                {
                    IsInstallPathValid = ValidatePathsInternal();
                }
            }

            // A new base error text re-runs validation, so the IsInstallPathValid setter
            // republishes InstallPathError; blank folders are skipped because the branch above
            // already handles them.
            if (e.PropertyName == nameof(PathValidationError) && !string.IsNullOrWhiteSpace(InstallDir))
            {
                IsInstallPathValid = ValidatePathsInternal();
            }
        }

        private bool ValidatePathsInternal()
        {
            //deafult validation from the base class
            var system = Environment.GetFolderPath(Environment.SpecialFolder.System);

            var diskCalc = new DiskSpaceCalculator(MainWindowViewModel);

            // The base validator runs only when folder selection is shown. If it fails, the method
            // returns false with the overflow flag cleared, so the message comes from
            // PathValidationError.
            if (Model.Configuration.UI.Pages.InstallWelcome.ShowInstallDirSelection &&
                !diskCalc.Validate(InstallDir, system, system, system, system))
            {
                isDriveSpaceOverflow = false;
                return false;
            }


            //validate drive size
            try
            {
                // Checks InstallDir against PackageSize. If that check throws, the exception
                // message is logged and the path is treated as valid.
                isDriveSpaceOverflow = InstallerCommon.Ui.Utils.InstallPathHelper.IsRequiredSizeOverlowed(InstallDir, PackageSize);
                return isDriveSpaceOverflow == false;
            }
            catch (Exception e)
            {
                Model.Logger.Log(e.Message);
            }

            return true;
        }

        private ulong CalculatePackageSizes()
        {
            ulong maxSize = 0;
            DiskSpaceCalculator.DiskSpace diskSpace = new DiskSpaceCalculator.DiskSpace();

            foreach (Package package in MainWindowViewModel.StatusInfo.Packages)
            {
                // Present packages add nothing. Every other package adds its install size, and one
                // that is not cached also adds its package size. Example: an absent package
                // needing 200 MB installed with a 50 MB package adds 250 MB, or 200 MB when it is
                // already cached.
                if (package.InitialState != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present)
                {
                    diskSpace.TotalSize += package.RequiredInstallSize.TotalMaxSize;

                    if (package.InitialState != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Cached)
                    {
                        diskSpace.TotalSize += package.PackageSize;
                    }

                    // maxSize copies the running total after each counted package, so the result
                    // is the sum over all packages that are not present, or 0 when none qualify.
                    maxSize = diskSpace.TotalSize;
                }
            }

            return maxSize;
        }

        private ulong CalculateOfficeSuitePackageSize()
        {
            ulong maxSize = 0;
            DiskSpaceCalculator.DiskSpace diskSpace = new DiskSpaceCalculator.DiskSpace();

            foreach (Package package in MainWindowViewModel.StatusInfo.Packages)
            {
                // Only the present package with this ID is counted, and because Present is not
                // Cached, its package size is always added as well.
                if (package.InitialState == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present && package.PackageId == OfficeSuitePackageId)
                {
                    diskSpace.TotalSize += package.RequiredInstallSize.TotalMaxSize;

                    if (package.InitialState != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Cached)
                    {
                        diskSpace.TotalSize += package.PackageSize;
                    }

                    maxSize = diskSpace.TotalSize;
                }
            }

            return maxSize;
        }

        private string GetTotalRequiredSizeString(ulong size)
        {
            // size is unsigned, so this test is true only for zero.
            if (size <= 0)
            {
                return string.Empty;
            }

            // Here 1048576 bytes make one MB. Example: 1610612736 bytes gives 1536 MB, which is
            // over 1024, so the GB template is used with 1.5.
            double sizeInMB = size / 1048576.0;

            string sizeString = string.Format(MainWindowViewModel.LocalizationReader.GetString("General_MB"), sizeInMB);
            if (sizeInMB > 1024)
            {
                double sizeInGb = sizeInMB / 1024.0;
                sizeString = string.Format(MainWindowViewModel.LocalizationReader.GetString("General_GB"), sizeInGb);
            }

            // The chosen MB or GB text is inserted into the General_InstallSizeInformation
            // template.
            return string.Format(MainWindowViewModel.LocalizationReader.GetString("General_InstallSizeInformation"), sizeString);
        }

        public override bool OnPassiveMode()
        {
            // Returns true for passive runs, and OnSilentMode below does the same for silent runs,
            // with no checks on this page.
            return true;
        }

        public override bool OnSilentMode()
        {
            return true;
        }
    }
}
