// Stand-in for the installer host's localization (Xeam.VisualInstaller.Localization): strings come from the application's resources.
using System.Globalization;
using System.Windows;

namespace Xeam.VisualInstaller.Localization
{
    /// <summary>
    /// Looks strings up by key in the application's resources, where the plug-in's string
    /// dictionaries are merged.
    /// </summary>
    public class LocalizationReader
    {
        /// <summary>
        /// The setup's UI culture.
        /// </summary>
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Returns the string stored under the key, or the key itself when none is.
        /// </summary>
        public string GetString(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}
