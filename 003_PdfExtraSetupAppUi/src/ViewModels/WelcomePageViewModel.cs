using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xeam.VisualInstaller;

namespace PdfExtraSetupApp.Ui.ViewModels
{
    /// <summary>
    /// Install welcome: the setup language and the licence checkbox.
    /// </summary>
    public class WelcomePageViewModel : InstallWelcomePageViewModel
    {
        /// <summary>
        /// Languages the user can choose for the setup and the installed product.
        /// </summary>
        private static readonly string[] LanguageNames =
        {
            "en-US", "de-DE", "fr-FR", "es-ES", "it-IT", "pt-BR", "nl-NL", "pl-PL", "ru-RU", "ja-JP", "zh-CN", "ko-KR"
        };

        private CultureInfo selectedLanguage;

        public WelcomePageViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            Languages = LanguageNames.Select(CultureInfo.GetCultureInfo).ToList();
            CultureInfo current = LocalizationReader.Culture;
            selectedLanguage = Languages.FirstOrDefault(l => l.Name == current.Name)
                ?? Languages.FirstOrDefault(l => l.TwoLetterISOLanguageName == current.TwoLetterISOLanguageName)
                ?? Languages[0];
            InitStrings();
        }

        /// <summary>
        /// Raised after the user picked another language and LocalizationReader.Culture follows it.
        /// </summary>
        public event EventHandler LanguageChanged;

        public IList<CultureInfo> Languages { get; }

        /// <summary>
        /// The chosen language; a new one becomes LocalizationReader.Culture and raises LanguageChanged.
        /// </summary>
        public CultureInfo SelectedLanguage
        {
            get
            {
                return selectedLanguage;
            }

            set
            {
                if (value == null || Equals(value, selectedLanguage))
                {
                    return;
                }

                selectedLanguage = value;
                LocalizationReader.Culture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                Model.Logger.Log($"WelcomePage: Language changed to {value.Name}.");
                InitStrings();
                OnPropertyChanged(nameof(SelectedLanguage));
                LanguageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the user accepted the licence; the options page enables Install from it.
        /// </summary>
        public bool AcceptLicenseChecked
        {
            get
            {
                return GetValue(() => AcceptLicenseChecked);
            }

            set
            {
                SetValue(() => AcceptLicenseChecked, value);
            }
        }

        private void InitStrings()
        {
            Title = LocalizationReader.GetString("PdfExtra_WelcomePageTitle");
        }
    }
}
