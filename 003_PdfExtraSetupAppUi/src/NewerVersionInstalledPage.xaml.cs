/*
 * Provides the page shown when a newer version is already installed, exported through MEF as an
 * IBootstrapperPage. Initialize binds a NewerVersionInstalledPageViewModel built from the main
 * window's view model as DataContext, and the silent and passive hooks return that view model's
 * answers. Before the page is shown, it switches the window to the maintenance state and records
 * NewerVersion in MainWindow.NavigatedFrom.
 */
using System.ComponentModel.Composition;


using System.Windows;

using System.Windows.Controls;

using System.Windows.Markup;

using System.Windows.Media.Animation;


using PdfExtraSetupApp.Ui.ViewModels;

using Xeam.VisualInstaller.Status;



namespace PdfExtraSetupApp.Ui

{
    /// <summary>
    /// Interaction logic for NewerVersionInstalledPage.xaml
    /// </summary>
    [Export(typeof(Xeam.VisualInstaller.IBootstrapperPage))]

    public partial class NewerVersionInstalledPage : UserControl, Xeam.VisualInstaller.IBootstrapperPage

    {
        #region Public Fields

        #endregion Public Fields



        #region Private Fields



        /// <summary>
        /// Null until Initialize runs, and every hook below dereferences it.
        /// </summary>
        private Xeam.VisualInstaller.NewerVersionInstalledPageViewModel _model;



        #endregion Private Fields



        #region Public Constructors



        public NewerVersionInstalledPage()

        {
            this.InitializeComponent();
        }



        #endregion Public Constructors



        #region Public Properties



        public string PageName => "NewerVersionInstalled";



        public string LocalizedPageNameId => "NewerVersionInstalledPageName";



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



        public void Initialize(Xeam.VisualInstaller.MainWindowViewModel mainViewModel)

        {
            this._model = new Xeam.VisualInstaller.NewerVersionInstalledPageViewModel(mainViewModel);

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
            // Null when the main window is not a MainWindow, in which case only NavigatedFrom is
            // updated.
            var parentWindow = this._model.MainWindowViewModel.MainWindow as Xeam.VisualInstaller.MainWindow;

            if (parentWindow != null)

            {
                parentWindow.GoToState("Maintenance", false);
            }

            // The finish page takes no follow-up action for this origin, because its switch
            // handles only the two progress origins.
            Xeam.VisualInstaller.MainWindow.NavigatedFrom = InstallerCommon.Ui.Enums.InstallatorPage.NewerVersion;
            return true;
        }



        #endregion Public Methods

    }
}
