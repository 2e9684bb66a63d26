/*
 * Holds app-wide state in static members, so pages can share the current book, brightness, font
 * size and two delegates without passing them through navigation. The values live only in memory
 * for the life of the process. Save is the only step that persists anything, and it writes just
 * Brightness and FontSize to IsolatedStorageSettings.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;

namespace Galdalio.elleRia.BookView
{
   public class CurrentBookInfo
    {
        private  static BookInfo currentBookInfo;
        /// <summary>
        /// 这个代表着当前书籍
        /// 设置成这样，方便读取
        /// 因为页面切换时候根据iD来读取书籍
        /// 所以使用静态变量保证传值
        /// </summary>
        public static  BookInfo bookinfo
        {
            get
            {
                return currentBookInfo;
            }
            set
            {
                currentBookInfo = value;
            }
        }

        /// <summary>
        /// Brightness and FontSize stay 0 until something assigns them, and Save then writes 0.
        /// </summary>
        private static double brightness;
        /// <summary>
        /// 这个参数保存亮度
        /// 设置静态，保证传值，设置获取前都修改时候
        /// </summary>
        public static double Brightness
        {
            get
            {
                return brightness;
            }
            set
            {
                brightness = value;
            }
        }

        private static double fontsize;
        /// <summary>
        /// 这个参数保存字体大小
        /// 设置静态，保证传值，设置获取前都修改时候
        /// </summary>
        public static double FontSize
        {
            get
            {
                return fontsize;
            }
            set
            {
                fontsize = value;
            }
        }

        /// <summary>
        /// 这个参数存储BackDel委托
        /// </summary>
        private static BackDel back;
        /// <summary>
        /// Judge and TiaoZhuan only store and return the delegate they were given. Both are null
        /// until assigned, so a caller has to check before invoking them.
        /// </summary>
        public static BackDel Judge
        {
            get
            {
                return back;
            }
            set
            {
                back = value;
            }
        }

        private static TiaoDel tiao;
        public static TiaoDel TiaoZhuan
        {
            get
            {
                return tiao;
            }
            set
            {
                tiao = value;
            }
        }

        /// <summary>
        /// Removes each key before writing it again, then calls Save once so both values reach
        /// storage together. Nothing in this class reads them back.
        /// </summary>
        public static void Save()
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("Brightness"))
            {
                IsolatedStorageSettings.ApplicationSettings.Remove("Brightness");
            }
            IsolatedStorageSettings.ApplicationSettings["Brightness"] = CurrentBookInfo.Brightness;
            if (IsolatedStorageSettings.ApplicationSettings.Contains("FontSize"))
            {
                IsolatedStorageSettings.ApplicationSettings.Remove("FontSize");
            }
            IsolatedStorageSettings.ApplicationSettings["FontSize"] = CurrentBookInfo.FontSize;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }
   
}
