/*
 * Defines what a page source must do. It is set up with a page size, font and theme, then returns
 * page elements forward or backward from a character offset and chapter index. It also saves and
 * checks marks.
 */
using System.Windows;
using System.Windows.Media;

namespace Galdalio.elleRia.BookView
{
    public interface IPageProvider
    {
        bool SetPageSize(Size size);
        bool SetFont(FontFamily fontFamily, double FontSize);
        FrameworkElement GetPage();
        FrameworkElement GetPage(int characterOffset);

        FrameworkElement GetPage(int characterOffset, int chapterIndex);

        FrameworkElement GetPrevPage();

        FrameworkElement GetPrevPage(int characterOffset);

        FrameworkElement GetPrevPage(int characterOffset, int chapterIndex);

        void Close();

        bool SaveMark(PageInfo currentPageInfo);

        void LoadFont();

        void SetTheme(Theme theme);

        FrameworkElement GetPrevPage(int characterOffset, int chapterIndex, bool isshangxia);

        bool HasMark(int startIndex);

        /// <summary>
        /// The AllDel callback is handed to the implementation, which decides whether and when to
        /// invoke it.
        /// </summary>
        bool CheckDownNext(int chapterIndex, AllDel animal);

        /// <summary>
        /// Because offset is an out parameter, every implementation must assign it on each return
        /// path.
        /// </summary>
        bool CheckDownPrev(int chapterIndex, out int offset, AllDel animal);

        int PageContainsCount();

        int Cal(int offset);

        void SetIsJump(bool b);
    }
}
