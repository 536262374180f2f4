/*
 * Turns a status code into a strip colour in two steps: AlarmStatusConverter first names the code,
 * and the name then picks the colour.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Converters
{
    /// <summary>
    /// Colours the alarm strip from the name AlarmStatusConverter gives the code, so the two never
    /// disagree.
    /// </summary>
    public class AlarmStatusColorConverter : IValueConverter
    {
        private readonly AlarmStatusConverter statusConverter = new AlarmStatusConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((string)statusConverter.Convert(value, typeof(string), parameter, culture))
            {
                case "warning":
                    return Color.Orange;
                case "alarm":
                    return Color.Red;
                case "error":
                    return Color.Gray;
            }
            // Any other name gives green, and so does a null name.
            return Color.Green;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A colour cannot be turned back into a code, so null is returned.
            return null;
        }
    }
}
