using System;
using System.Globalization;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Converters
{
    /// <summary>
    /// Shows a signal strength in dBm as the image of its band: strong, medium or weak.
    /// </summary>
    public class RssiConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int rssi = (int)value;
            if (rssi >= -60)
                return ImageSource.FromFile("ic_SignalStrong.png");
            if (rssi >= -80)
                return ImageSource.FromFile("ic_SignalMedium.png");
            return ImageSource.FromFile("ic_SignalWeak.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
