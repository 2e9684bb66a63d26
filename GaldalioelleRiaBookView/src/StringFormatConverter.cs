/*
 * Binding converter that uses the converter parameter as a composite format string when the target
 * is a string, so parameter "{0:N2}" with 3.5 gives "3.50" in an English culture. Other targets
 * get the value unchanged, as does ConvertBack.
 */
using System;
using System.Windows.Data;

namespace Galdalio.elleRia.BookView
{
    public class StringFormatConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((targetType == typeof(string)) && (parameter is string))
                return String.Format(culture, parameter as string, value);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
