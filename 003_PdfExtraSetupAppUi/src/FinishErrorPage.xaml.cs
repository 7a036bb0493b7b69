/*
 * Error ending page of the installer, exported through MEF as an IBootstrapperPage. Initialize
 * builds the page view model and, when that model carries no error text, fills it from the package
 * named in the final result; the page then binds to that model. Before the page is shown, it
 * switches the main window into its Maintenance visual state and records that navigation came from
 * the error page.
 */
using InstallerCommon.Ui.ViewModels;
using System;
using System.ComponentModel.Composition;
using static System.Environment;
using System.Windows;
using System.Windows.Controls;
using Xeam.VisualInstaller;

namespace PdfExtraSetupApp.Ui
{
    /// <summary>
    /// Interaction logic for FinishErrorPage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class FinishErrorPage : UserControl, IBootstrapperPage
    {
        private FinishErrorPageCustomViewModel model;
        public FinishErrorPage()
        {
            InitializeComponent();
        }
        public string PageName
        {
            get
            {
                return "FinishError";
            }
        }

        public string LocalizedPageNameId
        {
            get
            {
                return "FinishPageName";
            }
        }

        public string LocalizedPageName { get; set; }

        public bool AddToProcessStepBar { get; set; }

        public FrameworkElement Page
        {
            get
            {
                return this;
            }
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            model = new FinishErrorPageCustomViewModel(mainViewModel, Constants.PdfExtra);

            // The fallback runs only when the view model has no message and the final result names
            // a package id. For example, a package with display name A and error text B yields
            // "A", a line break, then "B".
            if (string.IsNullOrEmpty(model.ErrorMessage)
                && !string.IsNullOrEmpty(mainViewModel.StatusInfo.FinalResult.PackageId))
            {
                var package = mainViewModel.StatusInfo.GetPackageById(mainViewModel.StatusInfo.FinalResult.PackageId);
                if (package != null && package.InstallResult != null && !string.IsNullOrEmpty(package.InstallResult.ErrorMessage))
                {
                    model.ErrorMessage = package.DisplayName + NewLine + package.InstallResult.ErrorMessage;
                }
            }

            this.DataContext = model;
        }

        public bool OnSilentInstall()
        {
            return model.OnSilentMode();
        }

        public bool OnPassiveInstall()
        {
            return model.OnPassiveMode();
        }

        public bool OnBeforeShowPage()
        {
            // The cast yields null when the hosting window is not this installer's MainWindow, and
            // the state change is then skipped.
            MainWindow mainWindow = this.model.MainWindowViewModel.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.GoToState("Maintenance", false);
            }

            MainWindow.NavigatedFrom = InstallerCommon.Ui.Enums.InstallatorPage.Error;

            return true;
        }

    }
}
