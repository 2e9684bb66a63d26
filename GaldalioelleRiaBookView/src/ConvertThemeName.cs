/*
 * Binding converter that shortens a theme name for display: text longer than 6 characters keeps
 * its first 6 and gains "...", so a 9-character name shows as 6 characters plus the ellipsis.
 * Conversion back returns null, so it is one-way.
 */
using System;
using System.Windows.Data;

namespace Galdalio.elleRia.BookView
{
    public class ConvertThemeName : IValueConverter
    {

        #region IValueConverter Members
        /// <summary>
        /// 截断的长度
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string temp = value.ToString();
            if (temp.Length > 6)
            {
                temp = temp.Substring(0, 6) + "...";
            }
            return temp;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
    
}
