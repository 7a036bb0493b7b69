/*
 * Provides the first page of a normal install, exported through MEF as an IBootstrapperPage.
 * Initialize creates a WelcomePageViewModel once, together with a static OptionsPageViewModel that
 * this page keeps in step. The license checkbox drives the options model's IsAbleToInstall flag,
 * and a language change makes it rebuild its strings. Showing the page resets the window to the
 * common state and records InstallWelcomePage as the origin in MainWindow.NavigatedFrom.
 */
using System.ComponentModel;

using System.ComponentModel.Composition;

using System.Windows;

using System.Windows.Controls;

using PdfExtraSetupApp.Ui.ViewModels;

using Xeam.VisualInstaller;



namespace PdfExtraSetupApp.Ui

{
    /// <summary>
    /// Interaction logic for InstallWelcomePage
    /// </summary>
    [Export(typeof(IBootstrapperPage))]

    public partial class InstallWelcomePage : UserControl, IBootstrapperPage

    {
        #region Public Properties



        public string PageName => "InstallWelcome";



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



        public static OptionsPageViewModel OptionsPageInit

        {
            get { return optionsPageInit; }

            set { optionsPageInit = value; }
        }



        #endregion Public Properties



        #region Private Fields



        private WelcomePageViewModel model;



        /// <summary>
        /// Shared through OptionsPageInit, and replaced only when this page creates its first view
        /// model.
        /// </summary>
        private static OptionsPageViewModel optionsPageInit;



        #endregion Private Fields



        #region Public Constructors



        public InstallWelcomePage()

        {
            this.InitializeComponent();
        }



        #endregion Public Constructors



        #region Public Methods



        public void Initialize(MainWindowViewModel mainViewModel)

        {
            // The guard keeps a repeated Initialize from subscribing the handlers twice or
            // replacing OptionsPageInit, while DataContext is still rebound on every call.
            if (this.model == null)

            {
                this.model = new WelcomePageViewModel(mainViewModel);

                this.model.PropertyChanged += new PropertyChangedEventHandler(this._model_PropertyChanged);

                this.model.LanguageChanged += new System.EventHandler(this._model_LanguageChanged);

                InstallWelcomePage.OptionsPageInit = new OptionsPageViewModel(mainViewModel);
            }

            this.DataContext = this.model;
        }



        /// <summary>
        /// Runs only after Initialize has created OptionsPageInit, so the static is not null here.
        /// </summary>
        private void _model_LanguageChanged(object sender, System.EventArgs e)

        {
            InstallWelcomePage.OptionsPageInit.InitStrings();
        }



        private void _model_PropertyChanged(object sender, PropertyChangedEventArgs e)

        {
            // Other property changes are ignored. Only the license checkbox is mirrored, so
            // unchecking it also clears IsAbleToInstall.
            if (e.PropertyName == "AcceptLicenseChecked")

            {
                InstallWelcomePage.OptionsPageInit.IsAbleToInstall = this.model.AcceptLicenseChecked;
            }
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
                // In the first page we couldnt know if its an update or install.
                parentWindow.GoToState("Common", false);
            }

            // Other pages, such as the finish page, read this shared value to decide which
            // follow-up work applies.
            MainWindow.NavigatedFrom = InstallerCommon.Ui.Enums.InstallatorPage.InstallWelcomePage;
            return true;
        }
        #endregion Public Methods

    }
}
