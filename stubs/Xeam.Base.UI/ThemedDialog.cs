// Stand-in for the installer host's themed window (Xeam.Base.UI): a plain Window that applies a base theme and accent colours.
using System.Windows;
using System.Windows.Media;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xeam.Base.UI
{
    /// <summary>
    /// Named colour themes the host can hand to its window.
    /// </summary>
    public enum Theme
    {
        Default
    }

    /// <summary>
    /// Light or dark background for a theme.
    /// </summary>
    public enum ThemeBase
    {
        Light,
        Dark
    }

    /// <summary>
    /// Answer of a host dialog.
    /// </summary>
    public enum DialogResult
    {
        None,
        Yes,
        No
    }

    /// <summary>
    /// Window whose background and accent brushes follow the theme set on it.
    /// </summary>
    public class ThemedDialog : Window
    {
        /// <summary>
        /// Takes its template (close button PART_CloseButton, content PART_ContentPresenter, look
        /// states on PART_RootGrid) from Themes/Generic.xaml.
        /// </summary>
        static ThemedDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThemedDialog), new FrameworkPropertyMetadata(typeof(ThemedDialog)));
        }

        public ThemedDialog()
            : this(Theme.Default)
        {
        }

        public ThemedDialog(Theme theme)
        {
            SetTheme(theme, ThemeBase.Light, null, null);
        }

        /// <summary>
        /// Sets the background from the base and puts the accent colours in the window's resources
        /// as "AccentBrush" and "AccentContrastBrush".
        /// </summary>
        public void SetTheme(Theme theme, ThemeBase themeBase, Color? accentColor, Color? accentContrastColor)
        {
            Background = themeBase == ThemeBase.Dark ? Brushes.Black : Brushes.White;
            Foreground = themeBase == ThemeBase.Dark ? Brushes.White : Brushes.Black;
            Resources["AccentBrush"] = new SolidColorBrush(accentColor ?? SystemColors.HighlightColor);
            Resources["AccentContrastBrush"] = new SolidColorBrush(accentContrastColor ?? SystemColors.HighlightTextColor);
        }
    }
}
