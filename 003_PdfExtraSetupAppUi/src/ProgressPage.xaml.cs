/*
 * Wraps a ProgressPageCustomViewModel in a MEF-exported IBootstrapperPage and, before the page
 * shows, prepares the window and the shared navigation origin. Layout mode uses the common window
 * state, and every other mode uses the maintenance state. The recorded origin tells the finish
 * page which run ended: ProgressChange for maintenance mode and ProgressInstall for any other. A
 * finished maintenance run can then store the chosen language, and a finished install can start
 * the auto-updater.
 */
using System;

using System.ComponentModel.Composition;


using System.Windows;

using System.Windows.Controls;

using System.Windows.Markup;

using System.Windows.Media.Animation;


using InstallerCommon.Ui.Enums;

using Xeam.VisualInstaller;

using Xeam.VisualInstaller.Status;



namespace PdfExtraSetupApp.Ui

{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]

    public partial class ProgressPage : UserControl, IBootstrapperPage

    {
        #region Public Fields

        #endregion Public Fields



        #region Private Fields



        /// <summary>
        /// Null until Initialize runs, and OnBeforeShowPage reads its InstallationMode twice.
        /// </summary>
        private ViewModels.ProgressPageCustomViewModel model;



        #endregion Private Fields



        #region Public Constructors



        public ProgressPage()

        {
            this.InitializeComponent();
        }



        #endregion Public Constructors



        #region Public Properties



        public string PageName => "Progress";



        public string LocalizedPageNameId => "ProgressPageName";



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
            this.model = new ViewModels.ProgressPageCustomViewModel(mainViewModel);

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
                // E.g. Install mode reaches the else branch and uses the maintenance state, the
                // same as Maintenance mode.
                if (this.model.InstallationMode == InstallationMode.Layout)
                {
                    parentWindow.GoToState("Common", false);
                }
                else
                {
                    parentWindow.GoToState("Maintenance", false);
                }
            }

            // Set even when the window cast fails, and both Layout and Install map to
            // ProgressInstall.
            MainWindow.NavigatedFrom = this.model.InstallationMode == InstallationMode.Maintenance ? InstallerCommon.Ui.Enums.InstallatorPage.ProgressChange : InstallerCommon.Ui.Enums.InstallatorPage.ProgressInstall;
            return true;
        }
        #endregion Public Methods

    }
}
