/*
 * Provides the welcome page used in layout mode, exported through MEF as an IBootstrapperPage.
 * Initialize builds a LayoutWelcomePageViewModel from the main window's view model and binds it as
 * DataContext, and the silent and passive hooks return that view model's answers.
 */
using System.Windows;

using System.Windows.Controls;

using System.Windows.Markup;

using System.Windows.Media.Animation;




using System.ComponentModel.Composition;



namespace PdfExtraSetupApp.Ui

{
    /// <summary>
    /// Interaction logic for LayoutWelcomePage.xaml
    /// </summary>
    [Export(typeof(Xeam.VisualInstaller.IBootstrapperPage))]

    public partial class LayoutWelcomePage : UserControl, Xeam.VisualInstaller.IBootstrapperPage

    {
        #region Public Properties



        public string PageName => "LayoutWelcome";



        /// <summary>
        /// The same key as the install and maintenance welcome pages, so all three show one
        /// localized name.
        /// </summary>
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



        #region Private Fields



        /// <summary>
        /// Null until Initialize runs, so the mode hooks must not be called earlier.
        /// </summary>
        private Xeam.VisualInstaller.LayoutWelcomePageViewModel _model;



        #endregion Private Fields



        #region Public Constructors



        public LayoutWelcomePage()

        {
            this.InitializeComponent();
        }



        #endregion Public Constructors



        #region Public Methods



        public void Initialize(Xeam.VisualInstaller.MainWindowViewModel mainViewModel)

        {
            this._model = new Xeam.VisualInstaller.LayoutWelcomePageViewModel(mainViewModel);

            this.DataContext = this._model;
        }



        public bool OnSilentInstall()

        {
            return this._model.OnSilentMode();
        }



        public bool OnPassiveInstall()

        {
            return this._model.OnPassiveMode();
        }



        public bool OnBeforeShowPage()

        {
            // Unlike most pages, neither the window state nor MainWindow.NavigatedFrom is changed
            // here, so the previous origin stays recorded.
            return true;
        }



        #endregion Public Methods

    }
}
