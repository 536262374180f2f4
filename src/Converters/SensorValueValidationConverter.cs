using System;
using System.Globalization;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Converters
{
    /// <summary>
    /// Shows a sensor value as text; a value that is not a finite number shows as "--".
    /// </summary>
    public class SensorValueValidationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = (double)value;
            if (double.IsNaN(number) || double.IsInfinity(number))
                return "--";
            return number.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
