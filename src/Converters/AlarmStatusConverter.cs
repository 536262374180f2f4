/*
 * Maps an integer alarm status code, or its text form, to a severity name: 0 is normal, 2 and 4
 * are warning, 1 and 8 are alarm, and 128 is error.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Converters
{
	public class AlarmStatusConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int v;
			// Text that isn't an integer, and any unlisted code, shows as normal.
			if (!int.TryParse(value.ToString(), out v))
				return "normal";
			switch (v)
			{
				case 0:
					return "normal";
				case 2:
				case 4:
					return "warning";
				case 8:
				case 1:
					return "alarm";
				case 128:
					return "error";
			}
			return "normal";
		}

		/// <summary>
		/// Binding back is one-way only, so any value yields an empty string.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return "";
		}
	}
}
