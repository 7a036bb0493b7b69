using Xeam.VisualInstaller;

namespace InstallerCommon.Ui
{
    /// <summary>
    /// Records that the user accepted the licence agreement.
    /// </summary>
    public static class EulaAccepter
    {
        /// <summary>
        /// Bundle variable set to "1" once the licence is accepted; the packages can read it (e.g. as an MSI
        /// property) so the installed product does not ask again.
        /// </summary>
        public const string EulaAcceptedVariable = "EulaAccepted";

        /// <summary>
        /// Sets <see cref="EulaAcceptedVariable"/> to "1" in the bundle of <paramref name="viewModel"/>'s setup and
        /// logs the acceptance.
        /// </summary>
        public static void AcceptEula(InstallWelcomePageViewModel viewModel)
        {
            viewModel.MainWindowViewModel.WriteVariableToBundle(EulaAcceptedVariable, "1", false);
            viewModel.Model.Logger.Log("The user accepted the licence agreement.");
        }
    }
}
