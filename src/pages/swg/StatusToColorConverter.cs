/*
 * Turns a status word into a brush for WPF bindings, ignoring case. "online" or "up" give lime
 * green, "offline" or "down" give red, and anything else gives white, including null, non-string
 * values and error words. Conversion works in one direction only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace DrataZa.pages.swg
{
    public class StatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string status = value as string;

            return status?.ToLower() switch
            {
                "online" or "up" => Brushes.LimeGreen,
                "offline" or "down" => Brushes.Red,
                _ => Brushes.White
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
