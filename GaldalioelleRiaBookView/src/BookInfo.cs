/*
 * Defines the data the reader keeps for each book and for each laid-out character, plus small
 * helpers for XAML bindings and settings storage. BookInfo holds metadata, reading position and
 * pagination settings. XmlIgnore marks the download client and the computed Percentage, so an
 * XmlSerializer writes only the plain stored values. BooleanToVisibile and ConverBookName are
 * binding converters, CountView raises PropertyChanged for a bound counter, and SetService reads
 * and writes two integer settings in IsolatedStorageSettings under fixed keys.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Net;
using System.IO.IsolatedStorage;
using System.Globalization;
using System.Windows.Data;
using System.Xml.Serialization;


namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// 书的基本信息类
    /// </summary>
    public class BookInfo
    {
        /// <summary>
        /// Excluded from XML serialization, so saving a BookInfo writes no network object; nothing
        /// in this class assigns it.
        /// </summary>
        [XmlIgnore]
        public WebClient Client;        // 下载时的客户端
        /// <summary>
        /// 是否是收费书，如果为true，表示这个书需要先购买，然后才可以阅读
        /// </summary>
        public bool IsDownCharge { get; set; }
        /// <summary>
        /// 是否为连载书
        /// 如果是，当存储改为true
        /// </summary>
        public bool IsSeries { get; set; }
        /// <summary>
        /// 总章节
        /// </summary>
        public int TotalChapters { get; set; }
        /// <summary>
        /// 当前章节索引
        /// 这个可能会当做保留信息
        /// </summary>
        public int CurrentChapterI { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// The pagination version, page size, font family, font size and blank lines between
        /// chapters are stored as plain values with the book; nothing in this class compares them
        /// or recomputes pages when they change.
        /// </summary>
        public int PaginationVersion { get; set; }
        public Size PaginationPageSize { get; set; }
        public string PaginationFontFamily { get; set; }
        public double PaginationFontSize { get; set; }
        public int BlankLinesBetweenChapters { get; set; }
        /// <summary>
        /// CurrentChapterIndex and CurrentPageIndex are separate from CurrentChapterI above, and
        /// IsChapterAndPageInvalid is a stored flag with no logic here that sets or reads it.
        /// </summary>
        public int CurrentChapterIndex { get; set; }
        public int CurrentPageIndex { get; set; }
        public bool IsChapterAndPageInvalid { get; set; }
        /// <summary>
        /// CurrentCharacterOffset and TotalCharacterCount are the two inputs to Percentage below.
        /// </summary>
        public int CurrentCharacterOffset { get; set; }
        public int TotalCharacterCount { get; set; }
        /// <summary>
        /// Percentage is computed from the character offset, so it is left out of serialization.
        /// </summary>
        [XmlIgnore]
        public double Percentage
        {
            get
            {
                // Example: an offset of 250 out of 1000 characters gives 100.0 * 250 / 1000 =
                // 25.0. The 100.0 makes the arithmetic double, so a total of 0 yields NaN or
                // infinity rather than an exception, and the result is not clamped to 0..100.
                return 100.0 * this.CurrentCharacterOffset / this.TotalCharacterCount;
            }
        }
        public DateTime Creation { get; set; }
        public DateTime LastRead { get; set; }
        /// <summary>
        /// A public field rather than a property, which XmlSerializer still writes; it starts at -1
        /// and nothing in this class changes it.
        /// </summary>
        public int StreamLength = -1;
        public ObservableCollection<ChapterInfo> Chapters { get; set; }
        public ObservableCollection<Bookmark> Bookmarks { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// 图书作者
        /// </summary>
        public string Author { get; set; }
        /// <summary>
        /// 图书出版商
        /// </summary>
        public string Publisher { get; set; }
        /// <summary>
        /// 出版日期
        /// </summary>
        public DateTime PublisherDate { get; set; }
        /// <summary>
        /// 出版物标志（电子书ISBN)
        /// </summary>
        public string ISBN { get; set; }
         /// <summary>
        /// 阅读进度
        /// </summary>
        public string ProgressText { get; set; }
        /// <summary>
        /// BHRI  如果是连载书籍需要用到
        /// </summary>
        public int BHRI { get; set; }
        /// <summary>
        /// 书籍价格
        /// </summary>
        public double Price { get; set; }
        /// <summary>
        /// 分类，例如：爱情-言情-都市
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// 书籍类型ID
        /// 1 文本小说书籍
        /// 2 图文结合书籍 只支持PDF
        /// 3 EPUB格式
        /// 4 UMD格式
        /// 如果书籍类型为1，纯文本小说
        /// </summary>
        public int BookTypeId { get; set; }

        /// <summary>
        /// Only Chapters and Bookmarks get values here, so a new book starts with empty, non-null
        /// lists that views can observe. Every other member keeps its default, apart from
        /// StreamLength at -1.
        /// </summary>
        public BookInfo()
        {
            this.Chapters = new ObservableCollection<ChapterInfo>();
            this.Bookmarks = new ObservableCollection<Bookmark>();
        }
    }


    /// <summary>
    /// 单个字符的一般已处理的信息
    /// </summary>
    public class WordInfo
    {
        /// <summary>
        /// 字符需要显示在页面上的左边边界位置
        /// </summary>
        public int LocationLeft { get; set; }
        /// <summary>
        /// 字符需要显示在页面上的上边边界位置
        /// </summary>
        public int LocationTop { get; set; }
        /// <summary>
        /// 第一个字符在章节中的坐标
        /// </summary>
        public int CharacterIndex { get; set; }
        /// <summary>
        /// 字符所包括的字节少
        /// </summary>
        public int CharacterCount { get; set; }
        /// <summary>
        /// 字符文本值
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// 是否已满
        /// </summary>
        public bool IsFull { get; set; }
        /// <summary>
        /// 宽度
        /// </summary>
        public double Width { get; set; }
        /// <summary>
        /// 是否为斜体
        /// 所有从网上拿到的都不会，这转到app中使用
        /// </summary>
        public bool IsItalic { get; set; }
        /// <summary>
        /// Sets both flags to false explicitly; these are the same values a bool already has by
        /// default.
        /// </summary>
        public WordInfo()
        {
            this.IsFull = false;
            this.IsItalic = false;
        }
    }

    /// <summary>
    /// Maps true to Visible and false to Collapsed. The incoming value must be a boxed bool, or the
    /// unboxing cast throws.
    /// </summary>
    public class BooleanToVisibile : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;

        }

        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Collapsed converts back to false; any other Visibility value converts back to
            // true.
            if ((Visibility)value == Visibility.Collapsed) { return false; }
            else
                return true;

        }
    }
    /// <summary>
    /// Exposes one count for data binding.
    /// </summary>
    public class CountView : INotifyPropertyChanged
    {
        private int serialBookCount = 0;
        public int SerialBookCount
        {
            get
            {
                return this.serialBookCount;
            }
            set
            {
                // Each assignment raises PropertyChanged for SerialBookCount, even when the new
                // value equals the old one.
                this.serialBookCount = value;
                this.onPropertyChanged("SerialBookCount");
            }
        }

       

        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string propertyName)
        {
            // Checks for subscribers first, because invoking an event with no handlers would throw
            // a NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// The getters cast the stored object straight to int, so the key must exist and hold a boxed
    /// int. The save methods accept any object, so storing a value of another type makes the later
    /// getter's cast fail.
    /// </summary>
    public static class SetService
    {
       public static  int GetProtecteEyeTime()
        {

            return (int)IsolatedStorageSettings.ApplicationSettings["ProtecteEyeTime"];
        }
        public static int GetLockScreenTime()
        { 
            return (int)IsolatedStorageSettings.ApplicationSettings["LockScreenTime"];
        }

        public static void SaveProtecteEyeTime(object i)
        {
          // Writing through the indexer adds or replaces the entry; Save then persists the whole
          // settings dictionary.
          IsolatedStorageSettings. ApplicationSettings["ProtecteEyeTime"]=i;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
        public static void SaveLockScreenTime(object i)
        {
            IsolatedStorageSettings.ApplicationSettings["LockScreenTime"] = i;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }

    public class ConverBookName : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// Shortens a bound name for display: text longer than 7 characters keeps its first 7 and
        /// gains "...". For example, "ABCDEFGHIJ" becomes "ABCDEFG...", while a name of exactly 7
        /// characters is returned unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // value.ToString() throws if the binding supplies null.
            string m = value.ToString();
            if (m.Length > 7)
            {
                m = m.Substring(0, 7)+"...";
            }
            return m;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null means the converter only works in the source-to-target direction.
            return null;
        }

        #endregion
    }
}
