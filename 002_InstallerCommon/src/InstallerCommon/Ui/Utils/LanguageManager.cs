using System;
using System.Globalization;
using System.Threading;
using InstallerCommon.Ui.Localization;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Chooses the language the setup runs in and switches the setup to it.
    /// </summary>
    public class LanguageManager
    {
        /// <summary>
        /// Name of the command-line argument and bundle variable that ask for a language, e.g. LANGUAGE=de.
        /// </summary>
        public const string LanguageVariable = "LANGUAGE";

        private readonly BootstrapperModel model;
        private readonly MainWindowViewModel mainVm;
        private readonly string productName;

        /// <summary>
        /// Creates the manager for <paramref name="productName"/>, whose stored language is looked up.
        /// </summary>
        public LanguageManager(BootstrapperModel model, MainWindowViewModel mainVm, string productName)
        {
            this.model = model;
            this.mainVm = mainVm;
            this.productName = productName;
        }

        /// <summary>
        /// Picks the first valid language of: the LANGUAGE=... command-line argument, the LANGUAGE bundle
        /// variable, the language stored for the product (see <see cref="LanguageRegistryStore"/>), and the user's
        /// Windows display language. Sets it as the culture of the host's localization reader and as the UI
        /// culture of this thread and of threads started later. Returns its name, e.g. "de" or "ja-JP".
        /// </summary>
        public string SetLanguage()
        {
            CultureInfo culture = ToCulture(CommandLineParser.Find(LanguageVariable), "command line")
                ?? ToCulture(mainVm.ReadVariableFromBundle(LanguageVariable), "bundle variable")
                ?? ToCulture(ReadStoredLanguage(), "registry")
                ?? CultureInfo.CurrentUICulture;

            mainVm.LocalizationReader.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            model.Logger.Log($"Setup language: {culture.Name}.");
            return culture.Name;
        }

        private string ReadStoredLanguage()
        {
            return new LanguageRegistryStore(productName).TryReadLanguageFromRegistry(out string code) ? code : null;
        }

        /// <summary>
        /// The culture named by <paramref name="name"/>; null for an empty or unknown name (an unknown one is
        /// logged).
        /// </summary>
        private CultureInfo ToCulture(string name, string source)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            try
            {
                CultureInfo culture = CultureInfo.GetCultureInfo(name.Trim());
                return culture.Equals(CultureInfo.InvariantCulture) ? null : culture;
            }
            catch (CultureNotFoundException)
            {
                model.Logger.Log($"Language '{name}' from the {source} is not known; ignored.", LogType.Warning);
                return null;
            }
        }
    }
}
