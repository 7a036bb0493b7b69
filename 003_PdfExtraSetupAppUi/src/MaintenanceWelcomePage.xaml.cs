/*
 * Provides the welcome page for maintenance runs, exported through MEF as an IBootstrapperPage.
 * Initialize binds a MaintenancePageViewModel as DataContext. Before showing, the page switches
 * the window to the maintenance state and records itself in MainWindow.NavigatedFrom. When its
 * view model marks the page hidden in maintenance mode, it instead stops the office suite service
 * and plans an uninstall straight away, then returns false.
 */
using System.ComponentModel.Composition;


using System.Windows;

using System.Windows.Controls;

using System.Windows.Markup;

using System.Windows.Media.Animation;


using InstallerCommon.Ui.Enums;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using PdfExtraSetupApp.Ui.ViewModels;

using OfficeSuite.TagManager;

using Xeam.VisualInstaller;

using Xeam.VisualInstaller.Status;



namespace PdfExtraSetupApp.Ui

{
    /// <summary>
    /// Interaction logic for MaintenanceWelcomePage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]

    public partial class MaintenanceWelcomePage : UserControl, IBootstrapperPage

    {
        #region Private Fields



        private Xeam.VisualInstaller.MaintenanceWelcomePageViewModel model;



        #endregion Private Fields



        #region Public Constructors



        public MaintenanceWelcomePage()

        {
            this.InitializeComponent();
        }



        #endregion Public Constructors



        #region Public Properties



        public string PageName => "MaintenanceWelcome";



        public string LocalizedPageNameId => "WelcomePageName";



        public string LocalizedPageName

        {
            get;

            set;
        }



        public bool AddToProcessStepBar

        {
            get;

            set;
        }



        public FrameworkElement Page => this;



        #endregion Public Properties



        #region Public Methods



        public void Initialize(MainWindowViewModel mainViewModel)

        {
            this.model = new MaintenancePageViewModel(mainViewModel);

            this.DataContext = this.model;
        }



        public bool OnSilentInstall()

        {
            return this.model.OnSilentMode();
        }



        public bool OnPassiveInstall()

        {
            return this.model.OnPassiveMode();
        }



        public bool OnBeforeShowPage()

        {
            var parentWindow = this.model.MainWindowViewModel.MainWindow as MainWindow;

            if (parentWindow != null)

            {
                parentWindow.GoToState("Maintenance", false);
            }

            // Recorded even when the page ends up hidden.
            MainWindow.NavigatedFrom = InstallerCommon.Ui.Enums.InstallatorPage.MaintenancePage;



            // Both conditions are needed: a hidden page in any other mode only returns false,
            // without stopping the service or planning an action.
            if (!this.model.IsPageVisible && this.model.MainWindowViewModel.InstallationMode == InstallationMode.Maintenance)
            {
                // Logged before the stop attempt, so the log shows this step even if stopping
                // throws.
                this.model.Model.Logger.Log("MaintenanceWelcomePage: Trying to stop office suite service.");
                RunningDocumentsPageViewModel.StopOfficeSuiteService(this.model.Model.Logger);
                var nextAction = LaunchAction.Uninstall;
                this.model.MainWindowViewModel.PlanAction(nextAction);
            }

            // Returns the visibility flag, e.g. false after the automatic uninstall was planned
            // above.
            return this.model.IsPageVisible;
        }



        #endregion Public Methods

    }
}
