/*
 * Plain data object describing one reading theme: identifier, name, night-mode flag, selection
 * flag, page transition, text colour and size, background and brightness. It has no change
 * notification, so bound views do not pick up later property changes on their own.
 */
using System;
using System.Windows.Media;

namespace Galdalio.elleRia.BookView
{
    public class Theme
    {
        /// <summary>
        /// A public parameterless constructor lets XmlSerializer or XAML create a theme before its
        /// properties are set.
        /// </summary>
        public Theme() { }

        #region 字符串
        /// <summary>
        /// 唯一标识一种主题的类型的标志
        /// </summary>
        public string Guid
        {
            get;
            set;
        }
       
        /// <summary>
        /// 主题的名字
        /// </summary>
        public string Name
        {
            get;
            set;
        }
     
        #endregion


        /// <summary>
        /// 当前主题是否是夜间模式
        /// </summary>
        public bool ThemeType
        {
            get;
            set;
        }
      

        /// <summary>
        /// 当前主题是否是选中的
        /// </summary>
        public bool IsCurrent
        {
            get;
            set;
        }

        /// <summary>
        /// 翻页的方式
        /// </summary>
        public TransitionWay PageTransition
        {
            get;
            set;
        }

        /// <summary>
        /// 该主题下的字体颜色
        /// </summary>
        public Color Foreground
        {
            get;
            set;
        }

        /// <summary>
        /// 该主题下的字体大小
        /// </summary>
        public double FontSize
        {
            get;
            set;
        }

       
        /// <summary>
        /// 该主题下的背景颜色
        /// </summary>
        public string Background
        {
            // Kept as a string, unlike Foreground, which is a Color value.
            get;
            set;
        }

        /// <summary>
        /// 该主题下的屏幕亮度
        /// </summary>
        public double Brightness
        {
            get;
            set;
        }
    }
}
