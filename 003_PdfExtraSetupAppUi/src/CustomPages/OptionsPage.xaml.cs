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
        /// The options model the install welcome page builds and shares (InstallWelcomePage.OptionsPageInit),
        /// so that its licence checkbox reaches Install.
        /// </summary>
        private OptionsPageViewModel Model => InstallWelcomePage.OptionsPageInit;

        /// <summary>
        /// Nothing to build: the page shows the install welcome page's options model.
        /// </summary>
        public void Initialize(MainWindowViewModel mainViewModel)
        {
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
