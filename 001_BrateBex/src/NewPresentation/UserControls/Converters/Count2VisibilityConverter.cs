/*
 * Shows an element only when a bound count is positive and collapses it for zero or a negative
 * count. The value is unboxed directly, so it must be a boxed int or the cast throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BrateBex.NewPresentation.UserControls.Converters
{
	public class Count2VisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (int)value > 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
