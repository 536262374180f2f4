/*
 * Turns a byte array into an image source for binding; any other value, including null, gives null
 * and so no image.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Converters
{
    public class FileToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is byte[] file)
            {
                // Each call of the factory opens a fresh stream over the bytes.
                return ImageSource.FromStream(() => new MemoryStream(file));
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
