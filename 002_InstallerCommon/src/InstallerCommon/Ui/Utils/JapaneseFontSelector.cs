using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Gives the setup's windows a font made for Japanese when the setup runs in Japanese; WPF's default UI
    /// font would draw Japanese text with a mix of fallback fonts.
    /// </summary>
    public class JapaneseFontSelector
    {
        /// <summary>
        /// Windows' Japanese UI fonts, newest first.
        /// </summary>
        private const string JapaneseFonts = "Yu Gothic UI, Meiryo UI, MS UI Gothic";

        private static readonly FontFamily JapaneseFontFamily = new FontFamily(JapaneseFonts);
        private static bool windowHandlerRegistered;

        /// <summary>
        /// For a Japanese <paramref name="language"/> (e.g. "ja" or "ja-JP") sets the Japanese font on every open
        /// window of the application and on every window loaded later (dialogs included); the controls inside
        /// inherit it. Other languages keep the default font.
        /// </summary>
        public void Initialize(string language)
        {
            if (!IsJapanese(language))
            {
                return;
            }

            if (!windowHandlerRegistered)
            {
                EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(OnWindowLoaded));
                windowHandlerRegistered = true;
            }

            if (Application.Current != null)
            {
                foreach (Window window in Application.Current.Windows)
                {
                    window.FontFamily = JapaneseFontFamily;
                }
            }
        }

        private static void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Window window)
            {
                window.FontFamily = JapaneseFontFamily;
            }
        }

        private static bool IsJapanese(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
            {
                return false;
            }

            try
            {
                return CultureInfo.GetCultureInfo(language.Trim()).TwoLetterISOLanguageName == "ja";
            }
            catch (CultureNotFoundException)
            {
                return language.Trim().StartsWith("ja", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
