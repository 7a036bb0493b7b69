/*
 * Feature selection step of the installer, exported through MEF as an IBootstrapperPage and driven
 * by the main window view model. Initialize must run first, because it creates the page view model
 * that the install-mode and show callbacks use, and it gives the feature list its own data
 * context. The page reports itself showable only when feature selection is enabled and the bundle
 * action is Install or Modify. The file also holds a pass-through converter that breaks into an
 * attached debugger on each binding transfer.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xeam.Base.UI;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Data;
using Xeam.VisualInstaller.Status;

namespace PdfExtraSetupApp.Ui
{
    /// <summary>
    /// Interaction logic for FeatureSelectionPage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class FeatureSelectionPage : UserControl, IBootstrapperPage
    {
        private FeatureSelectionPageViewModel _model;

        public FeatureSelectionPage()
        {
            InitializeComponent();
        }

        public string PageName
        {
            get
            {
                return "FeatureSelection";
            }
        }

        public string LocalizedPageNameId
        {
            get
            {
                return "FeatureSelectionPageName";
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
            _model = new FeatureSelectionPageViewModel(mainViewModel);
            this.DataContext = _model;

            // The list binds to the feature model rather than the page view model, which overrides
            // the context it would inherit from the page.
            FeatureSelectList.DataContext = _model.FeatureModel;
        }

        public bool OnSilentInstall()
        {
            return _model.OnSilentMode();
        }

        public bool OnPassiveInstall()
        {
            return _model.OnPassiveMode();
        }

        public bool OnBeforeShowPage()
        {
            // For example, with feature selection enabled but a Repair or Uninstall action, the
            // result is false; with it disabled, any action gives false.
            bool result =
                _model.MainWindowViewModel.IsFeatureSelectionEnabled
                &&
                (_model.MainWindowViewModel.StatusInfo.BurnAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install ||
                    _model.MainWindowViewModel.StatusInfo.BurnAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Modify);
            return result;
        }

        private void FeatureSelectionPage_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }

    public class DatabindingDebugConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // It breaks only when a debugger is attached; otherwise the value passes through
            // unchanged in both directions.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }

            return value;
        }
    }
}
