/*
 * Code-behind for the system validation page, exported through MEF as a bootstrapper page, that
 * acts on its view model's validation outcome instead of waiting for the user. Initialize builds
 * the view model and subscribes to its property changes. When NextEnabled turns true, the page
 * runs NextCommand once on the UI dispatcher. When only the refresh button becomes enabled, it
 * switches the main window back to the maintenance state and reveals its own panel. Silent and
 * passive installs unsubscribe first and then delegate to the view model.
 */
using InstallerCommon.Ui.ViewModels;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Localization;
using Xeam.VisualInstaller.Status;
using ComponentModel = System.ComponentModel;

namespace PdfExtraSetupApp.Ui
{
    /// <summary>
    /// Interaction logic for SystemValidationPage.xaml
    /// </summary>
    [ComponentModel.Composition.Export(typeof(IBootstrapperPage))]
    public partial class SystemValidationPage : UserControl, IBootstrapperPage
    {
        SystemValidationPageViewModel model;
        /// <summary>
        /// Ensures NextCommand runs at most once per page, even when several queued dispatcher
        /// callbacks all see NextEnabled as true.
        /// </summary>
        private bool _nextExecuted = false;
        public SystemValidationPage()
        {
            InitializeComponent();
        }

        public string PageName
        {
            get { return "SystemValidation"; }
        }

        public string LocalizedPageNameId
        {
            get { return "SystemValidationPageName"; }
        }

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

        public FrameworkElement Page
        {
            get { return this; }
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            // Initialize must run before any other member that touches model; OnBeforeShowPage is
            // the only member that checks it for null.
            model = new SystemValidationPageViewModel(mainViewModel);
            model.ButtonCancelText = model.LocalizationReader.GetString("Button_Close");
            model.PropertyChanged += Model_PropertyChanged;
            this.DataContext = model;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both properties are handled by the same code because the decision below reads both
            // of them.
            if (e.PropertyName == nameof(model.NextEnabled) || e.PropertyName == nameof(model.RefreshButtonEnabled))
            {
                if (model.NextEnabled)
                {
                    // Unsubscribes once validation has passed. Callbacks that were already queued
                    // still run, which is why _nextExecuted is also checked.
                    model.PropertyChanged -= Model_PropertyChanged;
                }

                // The work is queued to the dispatcher, so the logged values and the decision use
                // the properties as they are when the callback runs, not as they were when the
                // event fired.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    model.Model.Logger.Log($"SystemValidationPage: NextEnabled changed to {model.NextEnabled}");
                    model.Model.Logger.Log($"SystemValidationPage: RefreshButtonEnabled changed to {model.RefreshButtonEnabled}");

                    if (!_nextExecuted)
                    {
                        if (model.NextEnabled)
                        {
                            _nextExecuted = true;
                            model.NextCommand.Execute(null);
                        }
                        else if (model.RefreshButtonEnabled)
                        {
                            // Queued again at ApplicationIdle priority, so the state change and
                            // the showing of MainPanel happen after pending UI work has been
                            // processed.
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                            {
                                //navigate "Back" to the maintenance page
                                if (model.MainWindowViewModel.MainWindow is MainWindow mwnd)
                                {
                                    mwnd.GoToState("Maintenance");
                                }

                                // Records this page on the static MainWindow.NavigatedFrom before
                                // the panel becomes visible.
                                MainWindow.NavigatedFrom = InstallerCommon.Ui.Enums.InstallatorPage.SystemValidation;

                                MainPanel.Visibility = Visibility.Visible;
                            }));
                        }
                    }
                }));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            model.MainWindowViewModel.RequestCancel();
        }

        public bool OnSilentInstall()
        {
            model.PropertyChanged -= Model_PropertyChanged;
            return model.OnSilentMode();
        }

        public bool OnPassiveInstall()
        {
            model.PropertyChanged -= Model_PropertyChanged;
            return model.OnPassiveMode();
        }

        /// <summary>
        /// Returns false only when a model exists and NextEnabled is already true; before
        /// Initialize has run, it returns true.
        /// </summary>
        public bool OnBeforeShowPage()
        {
            if (model != null && model.NextEnabled)
                return false;
            return true;
        }
    }
}
