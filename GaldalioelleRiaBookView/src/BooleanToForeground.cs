/*
 * Turns a bool into a foreground brush for binding: true gives the application resource
 * PhoneAccentBrush, false an opaque black SolidColorBrush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Galdalio.elleRia.BookView {
	public class BooleanToForeground : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return (bool)value ? Application.Current.Resources["PhoneAccentBrush"] : new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0x00, 0x00));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// Only opaque black maps back to false; any other color, the accent included, gives
			// true. A brush that is not a SolidColorBrush makes the cast throw.
			return ((SolidColorBrush)value).Color == Color.FromArgb(0xff, 0x00, 0x00, 0x00) ? false : true;
		}
	}
}
