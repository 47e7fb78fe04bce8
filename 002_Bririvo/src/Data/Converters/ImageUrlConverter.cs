/*
 * Converts a relative image path from a binding into an absolute https URL on a fixed host. It
 * works one way only, and ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Bririvo.Data.Converters
{
	public class ImageUrlConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A value that is not a string makes the cast throw.
			return GetAbsoluteUrl((string)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The path is appended directly after the host, so it must begin with "/"; a null path
		/// yields the bare host.
		/// </summary>
		public static string GetAbsoluteUrl(string relativeUrl)
		{
			return $"https://clinic.example{relativeUrl}";
		}
	}
}
