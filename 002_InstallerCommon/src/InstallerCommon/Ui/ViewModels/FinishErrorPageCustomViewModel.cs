using System;
using System.ComponentModel;
using System.Globalization;
using InstallerCommon.Ui.Resources;
using InstallerCommon.Ui.Utils;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Status;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.ViewModels
{
    /// <summary>
    /// Model of the page shown when the setup failed: a title naming the product and the reason of the failure.
    /// </summary>
    public class FinishErrorPageCustomViewModel : PageViewModel
    {
        private readonly string displayName;
        private string errorMessage;

        /// <summary>
        /// Creates the model for the product <paramref name="displayName"/>. The page is made before the run, so
        /// the reason is read from the run's final result whenever the page is shown (see
        /// <see cref="ErrorMessage"/>).
        /// </summary>
        public FinishErrorPageCustomViewModel(MainWindowViewModel mainVm, string displayName)
            : base(mainVm)
        {
            this.displayName = displayName;
            Title = InstallerTerminator.Format(LocalizationReader.GetString(LocalizationConstants.FinishErrorPage_Title), displayName);
            mainVm.PropertyChanged += MainVm_PropertyChanged;
        }

        /// <summary>
        /// The reason shown: the text set here, else one made from the run's final result once it failed (the
        /// failing package's name and the engine's message for it, or the system's description of the error
        /// code), else empty.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return string.IsNullOrEmpty(errorMessage) ? DescribeFailure() : errorMessage;
            }

            set
            {
                errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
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

        /// <summary>
        /// A new page means the run may have reached its result: the derived reason is announced again.
        /// </summary>
        private void MainVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.CurrentPage) && string.IsNullOrEmpty(errorMessage))
            {
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        private void LogFailure()
        {
            string message = ErrorMessage;
            if (!string.IsNullOrEmpty(message))
            {
                Model.Logger.Log($"{displayName} setup failed: {message}", LogType.Error);
            }
        }

        private string DescribeFailure()
        {
            StatusInfo status = MainWindowViewModel.StatusInfo;
            FinalResult result = status.FinalResult;
            if (result.Result != InstallationResult.Failed)
            {
                return string.Empty;
            }

            Package package = string.IsNullOrEmpty(result.PackageId) ? null : status.GetPackageById(result.PackageId);
            if (!string.IsNullOrEmpty(package?.InstallResult?.ErrorMessage))
            {
                return package.DisplayName + Environment.NewLine + package.InstallResult.ErrorMessage;
            }

            if (result.ErrorCode != 0)
            {
                try
                {
                    return string.Format(CultureInfo.CurrentCulture, LocalizationReader.GetString(LocalizationConstants.FinishErrorPage_ErrorCode),
                        DescribeErrorCode(result.ErrorCode), result.ErrorCode);
                }
                catch (FormatException)
                {
                    return DescribeErrorCode(result.ErrorCode);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The system's text for an HRESULT, e.g. "Fatal error during installation" for 0x80070643; a Win32 error
        /// wrapped in an HRESULT is described by its Win32 code.
        /// </summary>
        private static string DescribeErrorCode(int errorCode)
        {
            int code = (errorCode & 0xFFFF0000) == unchecked((int)0x80070000) ? errorCode & 0xFFFF : errorCode;
            return new Win32Exception(code).Message;
        }
    }
}
