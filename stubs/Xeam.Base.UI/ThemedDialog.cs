// Stand-in for the installer host's themed window (Xeam.Base.UI): a plain light Window with the host's template.
using System.Windows;
using System.Windows.Controls.Primitives;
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
    /// Background of a theme; the stand-in has the light one.
    /// </summary>
    public enum ThemeBase
    {
        Light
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
    /// Window with the host's template and light look; the template's close button closes a dialog.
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
        /// Gives the window the light look, whatever the theme and accent colours.
        /// </summary>
        public void SetTheme(Theme theme, ThemeBase themeBase, Color? accentColor, Color? accentContrastColor)
        {
            Background = Brushes.White;
            Foreground = Brushes.Black;
        }

        /// <summary>
        /// The close button closes a dialog; the application's main window, the plug-in's, handles
        /// the button itself.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_CloseButton") is ButtonBase closeButton)
            {
                closeButton.Click += (s, e) =>
                {
                    if (Application.Current?.MainWindow != this)
                    {
                        Close();
                    }
                };
            }
        }
    }
}
