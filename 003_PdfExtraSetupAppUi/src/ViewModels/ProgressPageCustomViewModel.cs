/*
 * Progress page model that chooses its title once, in the constructor, from the base class's
 * InstallationMode. Uninstall, repair, maintenance (shown as a change) and layout each get their
 * own localized string, and any other mode gets the install title.
 */
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Status;

namespace PdfExtraSetupApp.Ui.ViewModels
{
    /// <summary>
    /// Progress page whose title names what the run does (install, repair, uninstall, download).
    /// </summary>
    public class ProgressPageCustomViewModel : ProgressPageViewModel
    {
        public ProgressPageCustomViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            switch (InstallationMode)
            {
                case InstallationMode.Uninstall:
                    Title = LocalizationReader.GetString("ProgressPage_UninstallTitle");
                    break;
                case InstallationMode.Repair:
                    Title = LocalizationReader.GetString("ProgressPage_RepairTitle");
                    break;
                case InstallationMode.Maintenance:
                    Title = LocalizationReader.GetString("ProgressPage_ChangeTitle");
                    break;
                case InstallationMode.Layout:
                    Title = LocalizationReader.GetString("ProgressPage_LayoutTitle");
                    break;
                // Install and every mode not named above end here, so a mode without its own case
                // is titled as an install.
                default:
                    Title = LocalizationReader.GetString("ProgressPage_InstallTitle");
                    break;
            }
        }
    }
}
