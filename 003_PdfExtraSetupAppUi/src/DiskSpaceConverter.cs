/*
 * WPF converter that turns a double into disk-space text through LittleHelpers.FormatDiskSpace; it
 * supports one-way bindings only, since ConvertBack throws.
 */
using System;
using System.Windows.Data;
using Xeam.VisualInstaller.Utilities;

namespace PdfExtraSetupApp.Ui
{
    public class DiskSpaceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double, or the cast throws.
            return LittleHelpers.FormatDiskSpace((double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
