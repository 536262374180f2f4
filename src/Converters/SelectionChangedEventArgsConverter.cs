/*
 * Lets a selection-changed event argument pass through a binding unchanged, and throws for any
 * other type.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Converters
{
    public class SelectionChangedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,object parameter, CultureInfo culture)
        {
           
            // The type test is false for null, so null also throws here.
            if (!(value is SelectionChangedEventArgs))
            {
                throw new ArgumentException("Expected SelectionChangedEventArgs as value", "value");
            }

            return value;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

}
