// Stand-in for the installer host's plug-in contracts (Xeam.VisualInstaller): what the host imports through MEF.
using System.Windows;
using System.Windows.Media;
using Xeam.Base.UI;

namespace Xeam.VisualInstaller
{
    /// <summary>
    /// A page the host shows in its main window.
    /// </summary>
    public interface IBootstrapperPage
    {
        string PageName { get; }

        string LocalizedPageNameId { get; }

        string LocalizedPageName { get; set; }

        bool AddToProcessStepBar { get; set; }

        FrameworkElement Page { get; }

        void Initialize(MainWindowViewModel mainViewModel);

        bool OnSilentInstall();

        bool OnPassiveInstall();

        /// <summary>
        /// False skips the page.
        /// </summary>
        bool OnBeforeShowPage();
    }

    /// <summary>
    /// The main window a plug-in gives the host.
    /// </summary>
    public interface IBootstrapperMainWindow
    {
        Window Window { get; }

        Theme Theme { set; }

        ThemeBase ThemeBase { get; set; }

        Color? AccentColor { get; set; }

        Color? AccentContrastColor { get; set; }
    }
}
