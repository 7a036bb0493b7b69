/*
 * Setup page named RunningDocuments, exported through MEF, that lists the product's running
 * programs. Initialize builds a RunningDocumentsPageViewModel over the main model and binds it.
 * Before each showing, the page reloads that list and records itself as the page navigated from.
 * Silent and passive runs hand their decision to the same model. Initialize must come first,
 * because every other member that uses the model would dereference a null field until then.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using PdfExtraSetupApp.Ui.ViewModels;
using Xeam.VisualInstaller;

namespace PdfExtraSetupApp.Ui.CustomPages
{
    /// <summary>
    /// Lists the product's programs that must be closed, then goes on with the waiting step.
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class RunningDocumentsPage : UserControl, IBootstrapperPage
    {
        private RunningDocumentsPageViewModel model;

        public RunningDocumentsPage()
        {
            InitializeComponent();
        }

        public string PageName => "RunningDocuments";

        public string LocalizedPageNameId => "RunningDocumentsPageName";

        public string LocalizedPageName { get; set; }

        public bool AddToProcessStepBar { get; set; }

        public FrameworkElement Page => this;

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            model = new RunningDocumentsPageViewModel(mainViewModel);
            DataContext = model;
        }

        public bool OnSilentInstall()
        {
            return model.OnSilentMode();
        }

        public bool OnPassiveInstall()
        {
            return model.OnPassiveMode();
        }

        /// <summary>
        /// Reads the running programs and shows them.
        /// </summary>
        public bool OnBeforeShowPage()
        {
            // Refresh clears RunningApps before filling it, so coming back to this page never
            // shows stale or doubled entries.
            model.Refresh();
            Xeam.VisualInstaller.MainWindow.NavigatedFrom = InstallerCommon.Ui.Enums.InstallatorPage.RunningDocuments;
            return true;
        }
    }
}
