using System;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Converters
{
    public class ColorValidationConverter : IValueConverter
    {
        /// <summary>
        /// Validates Grey to Gray when setting color in a style. 
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Concatenating with an empty string turns null into an empty string. Every occurrence
            // is replaced, e.g. LightGrey becomes LightGray.
            return (value + string.Empty).Replace("Grey", "Gray");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
