using Xeam.VisualInstaller;

namespace InstallerCommon.Ui.Localization
{
    /// <summary>
    /// The setup's strings for the plug-in's own code and XAML: reads them through the host's localization
    /// reader, so they follow the language the setup runs in.
    /// </summary>
    public class LocalizationReader : ILocalizationReader
    {
        private readonly MainWindowViewModel mainVm;

        /// <summary>
        /// Creates the reader over the host's reader of <paramref name="mainVm"/>.
        /// </summary>
        public LocalizationReader(MainWindowViewModel mainVm)
        {
            this.mainVm = mainVm;
        }

        /// <summary>
        /// The text stored under <paramref name="resourceKey"/>; the host gives the key itself for a missing one.
        /// </summary>
        public string Localize(string resourceKey)
        {
            return mainVm.LocalizationReader.GetString(resourceKey);
        }
    }
}
