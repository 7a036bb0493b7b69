using System;
using System.Linq;
using System.Windows;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Adds resource dictionaries (styles, strings) to the application's resources, where every window of the
    /// setup finds them.
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// Merges the dictionary at <paramref name="packUri"/> (e.g.
        /// "pack://application:,,,/InstallerCommon.Ui;component/Themes/MessageBoxDialogStyle.xaml") into
        /// Application.Current.Resources, once. Throws when the dictionary cannot be loaded, or when there is no
        /// WPF application.
        /// </summary>
        public void Add(string packUri)
        {
            Application application = Application.Current
                ?? throw new InvalidOperationException("Resources can only be added to a running WPF application.");
            var source = new Uri(packUri, UriKind.Absolute);
            if (application.Resources.MergedDictionaries.Any(d => d.Source == source))
            {
                return;
            }

            application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = source });
        }
    }
}
