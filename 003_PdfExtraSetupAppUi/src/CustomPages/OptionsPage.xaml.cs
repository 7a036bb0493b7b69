using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using PdfExtraSetupApp.Ui.ViewModels;
using Xeam.VisualInstaller;

namespace PdfExtraSetupApp.Ui.CustomPages
{
    /// <summary>
    /// Install options: folder, shortcuts, file association, Back and Install.
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class OptionsPage : UserControl, IBootstrapperPage
    {
        private MainWindowViewModel mainViewModel;

        public OptionsPage()
        {
            InitializeComponent();
        }

        public string PageName => "Options";

        public string LocalizedPageNameId => "OptionsPageName";

        public string LocalizedPageName { get; set; }

        public bool AddToProcessStepBar { get; set; }

        public FrameworkElement Page => this;

        /// <summary>
        /// The options model the install welcome page shares (InstallWelcomePage.OptionsPageInit),
        /// so that its licence checkbox reaches Install; made here when that page has not made it.
        /// </summary>
        private OptionsPageViewModel Model
        {
            get
            {
                if (InstallWelcomePage.OptionsPageInit == null)
                {
                    InstallWelcomePage.OptionsPageInit = new OptionsPageViewModel(mainViewModel);
                }

                return InstallWelcomePage.OptionsPageInit;
            }
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;

            // Bound again before each showing, since the welcome page may replace the shared model.
            DataContext = InstallWelcomePage.OptionsPageInit;
        }

        public bool OnSilentInstall()
        {
            return Model.OnSilentMode();
        }

        public bool OnPassiveInstall()
        {
            return Model.OnPassiveMode();
        }

        /// <summary>
        /// Binds the shared model; an install sent on to the running documents page resumes as Install.
        /// </summary>
        public bool OnBeforeShowPage()
        {
            DataContext = Model;
            RunningDocumentsPageViewModel.NextStep = RunningDocumentsPageViewModel.NextStepType.Install;
            Xeam.VisualInstaller.MainWindow.NavigatedFrom = InstallerCommon.Ui.Enums.InstallatorPage.InstallationOptionsPage;
            return true;
        }
    }
}
