/*
 * Turns a bound count into a bool for a visibility binding, giving false for zero and true for any
 * other value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElneTro.Converters
{
    /// <summary>
    /// Turns a count into visibility: 0 hides, anything else shows.
    /// </summary>
    public class ZeroToHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 turns null into 0, so a null count hides too; 3 gives true.
            return System.Convert.ToInt32(value) != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
