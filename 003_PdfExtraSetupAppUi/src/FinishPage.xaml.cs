/*
 * Provides the last page of the setup wizard, exported through MEF as an IBootstrapperPage so the
 * host can discover it. Initialize builds a FinishPageCustomViewModel from the main window's view
 * model and binds it as DataContext, and the silent and passive hooks defer to that view model.
 * OnBeforeShowPage reads the static MainWindow.NavigatedFrom, which the progress page sets, to
 * pick a one-time follow-up. After a change run it switches the window state and may store the
 * chosen language, and after an install run it may start the auto-updater. It then marks
 * NavigatedFrom as FinishPage, so showing the page again does nothing more.
 */
using System.Windows;

using System.Windows.Controls;

using System.Windows.Markup;

using System.Windows.Media.Animation;





using System.ComponentModel.Composition;

using System.Linq;


using InstallerCommon.Ui.Localization;

using Xeam.VisualInstaller;

using Xeam.VisualInstaller.Status;



namespace PdfExtraSetupApp.Ui

{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]

    public partial class FinishPage : UserControl, IBootstrapperPage

    {
        #region Public Fields

        #endregion Public Fields



        #region Private Fields



        /// <summary>
        /// Null until Initialize runs, and every later member dereferences it, so Initialize must
        /// be called first.
        /// </summary>
        private ViewModels.FinishPageCustomViewModel model;



        #endregion Private Fields



        #region Public Constructors



        public FinishPage()

        {
            InitializeComponent();
        }



        #endregion Public Constructors



        #region Public Properties



        public string PageName => "Finish";



        public string LocalizedPageNameId => "FinishPageName";



        /// <summary>
        /// Exposes the same instance that Initialize binds as DataContext.
        /// </summary>
        public ViewModels.FinishPageCustomViewModel ViewModel => this.model;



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



        public void Initialize(MainWindowViewModel mainViewModel)

        {
            this.model = new ViewModels.FinishPageCustomViewModel(mainViewModel);

            this.DataContext = this.model;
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
            // The cast yields null when the main window is not a MainWindow, and then all of the
            // follow-up work below is skipped.
            var parentWindow = this.model.MainWindowViewModel.MainWindow as MainWindow;

            // After uninstall the main window is closed.
            if (parentWindow != null && (MainWindow.NavigatedFrom != InstallerCommon.Ui.Enums.InstallatorPage.FinishPage) && !this.model.MainWindowViewModel.Canceled)
            {
                // Any other origin falls through the switch with no action, e.g. arriving from the
                // newer-version page.
                switch (MainWindow.NavigatedFrom)
                {
                    case InstallerCommon.Ui.Enums.InstallatorPage.ProgressChange:
                        {
                            parentWindow.GoToState("Maintenance", false);
                            if (this.model.InstallationMode == InstallationMode.Maintenance)
                            {
                                // Overwrite the legacy registry value for language with the selected language from the setup
                                // This is necesarry for the OO installation to overwrite our chosen language.
                                OverwriteLanguageInRegistry();
                            }

                            break;
                        }

                    case InstallerCommon.Ui.Enums.InstallatorPage.ProgressInstall:
                        {
                            // The auto-updater starts only after an install where no older
                            // version was found.
                            if (this.model.InstallationMode == InstallationMode.Install && !parentWindow.IsOldVersionInstalled)
                            {
                                this.model.StartAutoUpdater();
                            }

                            break;
                        }
                }
            }

            // Set even when the block above was skipped, so a second call sees FinishPage and
            // neither writes the language nor starts the updater again.
            MainWindow.NavigatedFrom = InstallerCommon.Ui.Enums.InstallatorPage.FinishPage;
            return true;
        }
        #endregion Public Methods



        #region Private Methods



        /// <summary>

        /// Saves the chosen language in the legacy registry key.

        /// </summary>

        private void OverwriteLanguageInRegistry()

        {
            // The two-letter ISO code of the setup's current culture, e.g. a German culture gives
            // "de".
            var languageCode = this.model.MainWindowViewModel.LocalizationReader.Culture.TwoLetterISOLanguageName;

            var storage = new LanguageRegistryStore("PDFExtra");

            storage.WriteLanguageToRegistry(languageCode);
        }



        #endregion Private Methods

    }
}
