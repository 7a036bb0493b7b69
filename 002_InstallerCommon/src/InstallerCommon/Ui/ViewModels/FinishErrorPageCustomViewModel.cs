using InstallerCommon.Ui.Resources;
using InstallerCommon.Ui.Utils;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.ViewModels
{
    /// <summary>
    /// Model of the page shown when the setup failed: a title naming the product and the reason of the failure.
    /// </summary>
    public class FinishErrorPageCustomViewModel : PageViewModel
    {
        private readonly string displayName;

        /// <summary>
        /// Creates the model for the product <paramref name="displayName"/>.
        /// </summary>
        public FinishErrorPageCustomViewModel(MainWindowViewModel mainVm, string displayName)
            : base(mainVm)
        {
            this.displayName = displayName;
            Title = InstallerTerminator.Format(LocalizationReader.GetString(LocalizationConstants.FinishErrorPage_Title), displayName);
        }

        /// <summary>
        /// The reason shown; empty until the page sets it.
        /// </summary>
        public string ErrorMessage
        {
            get { return GetValue(() => ErrorMessage); }
            set { SetValue(() => ErrorMessage, value); }
        }

        /// <summary>
        /// Logs the failure for a run without UI and lets it end.
        /// </summary>
        public override bool OnSilentMode()
        {
            LogFailure();
            return true;
        }

        /// <summary>
        /// Logs the failure for a run with progress only and lets it end.
        /// </summary>
        public override bool OnPassiveMode()
        {
            LogFailure();
            return true;
        }

        private void LogFailure()
        {
            Model.Logger.Log($"{displayName} setup failed with code {MainWindowViewModel.StatusInfo.FinalResult.ErrorCode}: {ErrorMessage}", LogType.Error);
        }
    }
}
