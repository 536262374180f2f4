/*
 * Turns the same integer alarm codes into display labels and splits them by direction: 1 and 2 are
 * low, 4 and 8 are high.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Converters
{
	public class AlarmStatusLabelConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int v;
			// Non-integer text and any code outside the switch both show as OK.
			if (!int.TryParse(value.ToString(), out v))
				return "OK";
			switch (v)
			{
				case 0:
					return "OK";
				case 2:
					return "Low Warning";
				case 8:
					return "High Alarm";
				case 128:
					return "Error";
				case 1:
					return "Low Alarm";
				case 4:
					return "High Warning";
			}
			return "OK";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
