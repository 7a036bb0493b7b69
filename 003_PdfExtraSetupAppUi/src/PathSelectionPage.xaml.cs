/*
 * Wraps a PathSelectionPageViewModel in a MEF-exported IBootstrapperPage. Initialize creates it
 * from the main window's view model and binds it as DataContext, and the silent and passive hooks
 * return its answers.
 */
using System.ComponentModel.Composition;


using System.Windows;

using System.Windows.Controls;

using System.Windows.Markup;

using System.Windows.Media.Animation;




namespace PdfExtraSetupApp.Ui

{
    /// <summary>
    /// Interaction logic for PathSelectionPage.xaml
    /// </summary>
    [Export(typeof(Xeam.VisualInstaller.IBootstrapperPage))]

    public partial class PathSelectionPage : UserControl, Xeam.VisualInstaller.IBootstrapperPage

    {
        #region Private Fields



        /// <summary>
        /// Null until Initialize runs, so the mode hooks must not be called earlier.
        /// </summary>
        private Xeam.VisualInstaller.PathSelectionPageViewModel _model;



        #endregion Private Fields



        #region Public Constructors



        public PathSelectionPage()

        {
            this.InitializeComponent();
        }



        #endregion Public Constructors



        #region Public Properties



        public string PageName => "PathSelection";



        public string LocalizedPageNameId => "PathSelectionPageName";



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



        /// <summary>
        /// Each call replaces the view model, so state from an earlier call is dropped.
        /// </summary>
        public void Initialize(Xeam.VisualInstaller.MainWindowViewModel mainViewModel)

        {
            this._model = new Xeam.VisualInstaller.PathSelectionPageViewModel(mainViewModel);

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
            // Returns true without changing the window state or MainWindow.NavigatedFrom, so the
            // origin recorded by the previous page stays in place.
            return true;
        }



        #endregion Public Methods

    }
}
