/*
 * Lays out the text of an EBK3 book into screen pages, one chapter at a time, builds each page as
 * a panel of text lines, and fetches chapters that the local file does not hold yet. Positions are
 * book-wide character offsets. GetPage lays out forward from currentNextIndex, and GetPrevPage,
 * through GetWordInfos, lays out the lines that end at currentPrevIndex. ReadTxt loads the current
 * chapter into CurrentTxt and calls Check, which queues the next chapter for a background download
 * when it is missing. A download first asks the server for the chapter count, then hands off to
 * DownloadBook, whose callbacks rebuild the chapter table through BuildChapters and clear the busy
 * state through Pro or UIOperate. The constructor must run SetPageSize and SetFont before
 * LoadFont, because every layout metric comes from the page size and font size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Galdalio.elleRia.ViewModel;
using System.Threading;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Galdalio.elleRia.EBK3;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class PageProvider : IPageProvider
    {
        #region Fields
        public BookInfo bookinfo { get; set; }  //书本数据
        /// <summary>
        /// Text of the chapter at CurrentChapterI, after ReadTxt has moved its trailing line break
        /// to the front; every in-chapter offset indexes into this string.
        /// </summary>
        public string CurrentTxt { get; set; }
        /// <summary>
        /// Saves the book settings and supplies the display name shown when a page's first line is
        /// blank.
        /// </summary>
        private BookInfoOpera bio = new BookInfoOpera();
        /// <summary>
        /// Shows the busy indicator (true) or hides it (false) around chapter downloads.
        /// </summary>
        public ShowDel Progress { get; set; }
        public AllDel Reload { get; set; }
        /// <summary>
        /// Turns page turning off (true) or back on (false) while a download is pending.
        /// </summary>
        public ShowDel Forbidden { get; set; }
        /// <summary>
        /// Set by ReloadChapter2 when a user-requested download finishes; while it is true,
        /// CheckDownPrev and CheckDownNext report the chapter as ready. The GetPage and GetPrevPage
        /// overloads that take a chapter number clear it.
        /// </summary>
        private bool isDown = false;
        /// <summary>
        /// True while a download started by down or CheckDownNext is in flight; Pro(false) and
        /// UIOperate(false) clear it.
        /// </summary>
        private bool QueryDown = false;

        /// <summary>
        /// Measures text at unit font size; each width and height it returns is multiplied by
        /// fontSize before use.
        /// </summary>
        private FontMetrics fontMetrics = new FontMetrics(new Font());
        /// <summary>
        /// Upper bound used by AddSpace: a request for more spaces than this returns the text
        /// unchanged.
        /// </summary>
        private const int FirstLineIndent = 3;
        private const double ParagraphSpacing = 1d / 3;
        private Theme theme;
        private double fontSize = 0;
        private Size pageSize;  //阅读页面可显示范围
        private Color fontColor;

        /// <summary>
        /// Lines of the page being built. GetPage appends to it, GetPrevPage replaces it, and
        /// BuildPageElement consumes and clears it, so a forward page starts from an empty list.
        /// </summary>
        private List<WordInfo> wordInfos = new List<WordInfo>(); //阅读数据
        /// <summary>
        /// Record of the page being built; BuildPageElement puts it in the panel's Tag and replaces
        /// it with a fresh instance.
        /// </summary>
        PageInfo pageinfo = new PageInfo();

        private double fontHeight = 0;  //字符物理高度，含行间
        private Ebk3Open ebk3Book;  //ebk3工具
        /// <summary>
        /// Seven spaces. The layout code subtracts a literal 7 from the length of each indented
        /// line, so changing this string's length breaks the offset arithmetic in GetPage and
        /// GetWordInfos.
        /// </summary>
        private string paragraphIndent = "       ";  //行头空格
        private Size spaceSize;

        /// <summary>
        /// Book-wide offset; subtracting the current chapter's CharacterIndex gives the position in
        /// CurrentTxt. GetPage advances it by the source characters of every line it lays out, so
        /// after a page it holds the next page's start.
        /// </summary>
        private int currentNextIndex = 0; //current text start index,not chapter index begin with 0
        /// <summary>
        /// Book-wide offset at which the previous page must end; GetWordInfos lays out the lines
        /// that come before it.
        /// </summary>
        private int currentPrevIndex = 0;

        #endregion

        /// <summary>
        /// The book ID is appended to this address; the reply is XML whose root has a chapterCnt
        /// element holding the number of chapters on the server.
        /// </summary>
        private const string ChapterCountUrl = "http://mobi.bookstore.example:15000/r/chaptersCount?bid=";

        /// <summary>
        /// Linear search over the stored chapters; it returns -1 when the chapter number is not in
        /// the file, for example a chapter not yet downloaded.
        /// </summary>
        public int GetI(int chapterIndex)
        {
            for (int i = 0; i < bookinfo.Chapters.Count; i++)
            {
                if (bookinfo.Chapters[i].ChapterIndex == chapterIndex)
                {
                    return bookinfo.Chapters[i].I;
                }
            }

            return -1;


        }

        /// <summary>
        /// Inverse of GetI: it returns the chapter number at list position ii, or -1 when no entry
        /// has that position.
        /// </summary>
        public int GetIndex(int ii)
        {
            for (int i = 0; i < bookinfo.Chapters.Count; i++)
            {
                if (bookinfo.Chapters[i].I == ii)
                {
                    return bookinfo.Chapters[i].ChapterIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// The chapter table is built from the file only when bookinfo has none yet, and it is
        /// saved at once; later opens reuse the saved table.
        /// </summary>
        public PageProvider(BookInfo bookinfo, Theme theme, ShowDel del, ShowDel forbidden)
        {

            this.bookinfo = bookinfo;

            this.Progress = del;
            this.theme = theme;
            Forbidden = forbidden;

            if (ebk3Book != null)
            {
                ebk3Book.EBK3Close();
            }
            ebk3Book = new Ebk3Open();
            // A failed open only shows a message, and construction goes on regardless.
            try
            {
                ebk3Book.EBK3Open(bookinfo.FileName);
            }
            catch (Exception e3)
            {
                CommonHelper.Toast(CommonHelper.ToastTitle, "文件打开失败，请重新打开");
            }

            if (bookinfo.Chapters == null || bookinfo.Chapters.Count <= 0)
            {
                List<Galdalio.elleRia.EBK3.ChapterListModel> list = ebk3Book.EBK3GetChapterList();
                BuildChapters(list);
                bio.SaveSetting(this.bookinfo);
            }

            // Forward and backward layout both start from the saved reading position, so the first
            // forward page begins there and the first backward page ends there.
            currentPrevIndex = currentNextIndex = bookinfo.CurrentCharacterOffset;

            ReadTxt();

            // The size is written to bookinfo before SetPageSize runs, so SetPageSize reports no
            // change here; this constructor uses the same fixed size for every book.
            bookinfo.PaginationPageSize = new Size(480, 710);
            SetPageSize(bookinfo.PaginationPageSize);
            // The font family comes from the saved book settings and the size from
            // CurrentBookInfo.
            SetFont(new FontFamily(bookinfo.PaginationFontFamily), CurrentBookInfo.FontSize);
            // Must follow SetPageSize and SetFont, because LoadFont reads pageSize and fontSize.
            LoadFont();
            
            // Hides the busy indicator and re-enables page turning through the delegates just
            // stored.
            del(false);
            forbidden(false);
        }

        /// <summary>
        /// Returns 1 when the chapter at CurrentChapterI was read into CurrentTxt, and 0 otherwise.
        /// It reads only when the entry at CurrentChapterI really has the number
        /// CurrentChapterIndex. When the wanted chapter is missing from the file (a gap in the
        /// stored list), nothing is read and callers undo their step.
        /// </summary>
        public int ReadTxt()
        {
            // Past the end of a fully stored book.
            if (bookinfo.Chapters.Count == bookinfo.TotalChapters && bookinfo.CurrentChapterI >= bookinfo.TotalChapters)
            {
                return 0;
            }
            if (bookinfo.CurrentChapterI < 0)
            {
                return 0;
            }
            if (bookinfo.CurrentChapterI >= bookinfo.Chapters.Count)
            {
                return 0;
            }
            if (bookinfo.CurrentChapterIndex == bookinfo.Chapters[bookinfo.CurrentChapterI].ChapterIndex)
            {
                if (ReadTxt(bookinfo.CurrentChapterI))
                {
                    return 1;
                }
                else return 0;
            }
            return 0;
        }

        /// <summary>
        /// Reads the chapter at list position i, not chapter number i. A null read is retried by
        /// closing the reader and opening the file again, with one more reopen when EBK3Open does
        /// not return 0. An exception during the retry closes the reader and reports failure.
        /// </summary>
        public bool ReadTxt(int i)
        {
            if (i > bookinfo.Chapters.Count - 1)
            {
                return false;
            }

            CurrentTxt = ebk3Book.EBK3GetChapter(i);
            if (CurrentTxt == null)
            {
                ebk3Book.EBK3Close();
                ebk3Book = new Ebk3Open();
                try
                {
                    if (ebk3Book.EBK3Open(bookinfo.FileName) == 0)
                    {
                        CurrentTxt = ebk3Book.EBK3GetChapter(i);
                    }
                    else
                    {
                        ebk3Book.EBK3Close();
                        ebk3Book = new Ebk3Open();
                        ebk3Book.EBK3Open(bookinfo.FileName);
                        CurrentTxt = ebk3Book.EBK3GetChapter(i);
                    }
                }
                catch (Exception e2)
                {
                    ebk3Book.EBK3Close();
                    return false;
                }


            }
            if (CurrentTxt == null)
            {
                return false;
            }
            else
            {
                // Check runs on every successful read, so reading a chapter is what schedules the
                // download of the one after it.
                Check();
                if (CurrentTxt.EndsWith("\r\n"))
                {
                    // The chapter's trailing line break is moved to the front, so every chapter
                    // begins with a paragraph head and its first line gets the indent. With "\r\n",
                    // "\n" or "\r" the length is unchanged; no trailing break adds two, which
                    // BuildChapters does not account for.
                    CurrentTxt = "\r\n" + CurrentTxt.Substring(0, CurrentTxt.Length - 2);
                }
                else if (CurrentTxt.EndsWith("\n"))
                {
                    CurrentTxt = "\n" + CurrentTxt.Substring(0, CurrentTxt.Length - 1);
                }
                else if (CurrentTxt.EndsWith("\r"))
                {
                    CurrentTxt = "\r" + CurrentTxt.Substring(0, CurrentTxt.Length - 1);
                }
                else
                {
                    CurrentTxt = "\r\n" + CurrentTxt;
                }

                return true;
            }
        }


        /// <summary>
        /// 设置阅读页面可显示范围
        /// </summary>
        /// <param name="size"></param>
        /// <returns>pageSize是否发生改变</returns>
        public bool SetPageSize(Size size)
        {
            bool ret = false;
            // pageSize is updated even when unchanged; the return value only tracks the size
            // stored in bookinfo.
            pageSize = size;
            if (bookinfo.PaginationPageSize != pageSize)
            {
                bookinfo.PaginationPageSize = pageSize;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// The FontMetrics is rebuilt only when the family differs from the current one. The return
        /// value reports whether the family or size stored in bookinfo changed. LoadFont must run
        /// afterwards for a new size to affect layout.
        /// </summary>
        public bool SetFont(FontFamily fontFamily, double fontSize)
        {
            if (fontFamily != fontMetrics.Font.FontFamily)
            {
                fontMetrics = new FontMetrics(new Font(fontFamily.Source));
            }
            bool ret = false;
            this.fontSize = fontSize;
            if (bookinfo != null)
            {
                if (bookinfo.PaginationFontFamily != fontFamily.Source || bookinfo.PaginationFontSize != fontSize)
                {
                    bookinfo.PaginationFontFamily = fontFamily.Source;
                    bookinfo.PaginationFontSize = fontSize;
                    ret = true;
                }
            }
            return ret;
        }

        public bool SetFont(FontFamily fontFamily, double fontSize, Color fontColor)
        {
            // The colour is only stored; BuildPageElement paints with theme.Foreground.
            this.fontColor = fontColor;
            return SetFont(fontFamily, fontSize);
        }

        /// <summary>
        /// Derives the layout grid from one measured space. With fontSize 24, a space measuring 0.3
        /// by 1.2 and a 480 by 710 page: lineHeight = round(24 × 1.2 × 1.5) = 43, pageWidth = 424,
        /// lineSize = floor(424 / 24.3) = 17 characters, and lineCount = floor((710 − 28.8) / 43) +
        /// 1 = 16 lines.
        /// </summary>
        public void LoadFont()
        {
            Size size = fontMetrics.MeasureText(" ");
            fontHeight = size.Height;
            lineHeight = (int)Math.Round(fontSize * size.Height * 1.5);
            spaceWidth = (int)Math.Ceiling(fontSize * size.Width);
            pageWidth = pageSize.Width - 56;
            // lineSize is only a first guess that counts every glyph as one em plus a space wide;
            // GetPage and GetWordInfos then grow each line by measuring until it reaches
            // pageWidth.
            lineSize = Convert.ToInt32(Math.Floor(pageWidth / (fontSize + size.Width)));
            // The added line is the first row, which needs only one text height instead of a full
            // lineHeight.
            lineCount = Convert.ToInt32(Math.Floor((pageSize.Height - fontSize * size.Height) / lineHeight)) + 1;
        }

        /// <summary>
        /// Layout grid computed by LoadFont. All of these stay 0 until LoadFont runs, and with
        /// lineCount 0 GetPage lays out no lines.
        /// </summary>
        int lineSize = 0;
        int lineCount = 0;
        int lineHeight = 0;
        int spaceWidth = 0;
        double pageWidth = 0;
        /// <summary>
        /// Lays out one page forward from currentNextIndex, moves into the next chapter when the
        /// text runs out, and advances currentNextIndex past what it laid out. Returns null when no
        /// text can be read, when the book's last chapter has been shown in full, or when the next
        /// chapter cannot be read.
        /// </summary>
        public FrameworkElement GetPage()
        {
            if (CurrentTxt == null)
            {
                if (ReadTxt() == 0)
                {
                    return null;
                }
            }
            if (bookinfo.CurrentChapterI >= bookinfo.Chapters.Count)
            {
                return null;
            }
            // Position inside CurrentTxt. The loop works in these local offsets and advances
            // currentNextIndex in step.
            int startIndex = currentNextIndex - bookinfo.Chapters[bookinfo.CurrentChapterI].CharacterIndex;
            // At the exact end of the last stored chapter, either the book is finished or the next
            // chapter number is tried.
            if (startIndex == CurrentTxt.Length && bookinfo.Chapters.Count - 1 == bookinfo.CurrentChapterI)
            {
                if (bookinfo.CurrentChapterIndex >= bookinfo.TotalChapters - 1) //the last chapter
                {
                    return null;
                }
                else
                {
                    bookinfo.CurrentChapterI++;
                    bookinfo.CurrentChapterIndex++;
                    // A result of 0 means the next chapter could not be read (for example it is
                    // not in the file); the counters are put back so the position stays on the
                    // last readable chapter.
                    int flag = ReadTxt();
                    if (flag == 0)
                    {
                        bookinfo.CurrentChapterIndex--;
                        bookinfo.CurrentChapterI--;
                        return null;
                    }
                    else if (flag == 1)
                    {

                    }
                    else
                    {
                        return null;
                    }
                }
            }
            // A start before the chapter, such as an offset left over from an earlier chapter
            // table, is clamped to the chapter's beginning.
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            bool isUseUp = false;   //每页最后一行是否已满
            if (wordInfos == null)
            {
                wordInfos = new List<WordInfo>();
            }
            bool isFirstLine = false;
            {
                for (int i = 0; i < lineCount; i++)
                {
                    bool isFull = false;    //每行是否已填充满
                    double width = 0;  //每行的宽度
                    int offsetLen = 0;
                    if (isUseUp)    //已填充满，则每页后面加一空行
                    {
                        // The blank row has CharacterIndex and CharacterCount 0, so it moves
                        // neither offset; it only separates one chapter's end from the next
                        // chapter's start on the same page.
                        WordInfo space = new WordInfo();
                        space.LocationLeft = 20;
                        space.LocationTop = Convert.ToInt32(fontSize + spaceSize.Height) * (i + 1);
                        space.CharacterIndex = 0;
                        space.CharacterCount = 0;
                        space.Text = " ";
                        wordInfos.Add(space);
                        isUseUp = false;
                    }
                    else
                    {
                        string s = string.Empty;
                        bool isHaveHead = false;    //是否已有段落换行
                        int headCount = 0;  //原本段落的\r\n个数
                        // Takes up to lineSize source characters; near the end it takes the
                        // remainder and marks the row as the chapter's last.
                        int sL = lineSize;
                        if (startIndex + sL < CurrentTxt.Length)
                        {

                        }
                        else
                        {
                            sL = CurrentTxt.Length - startIndex;
                            if (sL < 0)
                            {
                                break;
                            }
                            isUseUp = true;
                        }
                        s = CurrentTxt.Substring(startIndex, sL);
                        // A break inside the remainder means more rows are still to come, so the
                        // row is not the last one after all.
                        if (isUseUp)
                        {
                            if (s.Contains('\n'))
                            {
                                isUseUp = false;
                            }
                        }
                        // A row that starts with a line break begins a paragraph. The break is
                        // dropped, and CalSpace swaps the source's leading spaces for the fixed
                        // indent, returning how many it removed so the offset can be corrected
                        // later.
                        if (s.StartsWith("\r\n"))
                        {
                            isHaveHead = true;
                            offsetLen = 2;
                            s = s.Substring(offsetLen, s.Length - offsetLen);
                            s = CalSpace(s, out headCount);
                        }
                        else if (s.StartsWith("\n") || s.StartsWith("\r"))
                        {
                            isHaveHead = true;
                            offsetLen = 1;
                            s = s.Substring(offsetLen, s.Length - offsetLen);
                            s = CalSpace(s, out headCount);
                        }
                        // Rows other than the chapter's last are cut at their first line break.
                        // The break stays in the text and starts the next row as a paragraph head.
                        if (!isUseUp)
                        {
                            if (s.Contains("\r\n"))
                            {
                                s = s.Substring(0, s.IndexOf("\r\n"));
                            }
                            else if (s.Contains("\n"))
                            {
                                s = s.Substring(0, s.IndexOf("\n"));
                            }
                            else if (s.Contains("\r"))
                            {
                                s = s.Substring(0, s.IndexOf("\r"));
                            }
                            else
                            {
                                // With no break in the first lineSize characters, the row grows
                                // one source character at a time and is measured again each time,
                                // as long as it is narrower than pageWidth. Each slice is taken
                                // from CurrentTxt afresh, so the head strip and indent are applied
                                // again on every step. A break or the end of the text stops the
                                // growth.
                                Size wordSize = fontMetrics.MeasureText(s);
                                int lineWidth = (int)Math.Ceiling(fontSize * wordSize.Width);
                                while (lineWidth < pageWidth)
                                {
                                    // width keeps the last measured width that still fitted.
                                    width = lineWidth;
                                    sL++;
                                    if (startIndex + sL > CurrentTxt.Length)
                                    {
                                        isUseUp = true;
                                        break;
                                    }
                                    s = CurrentTxt.Substring(startIndex, sL);
                                    if (s.EndsWith("\r"))
                                    {
                                        s = s.Substring(0, s.LastIndexOf("\r"));
                                        if (isHaveHead)
                                        {
                                            s = s.Substring(offsetLen, s.Length - offsetLen);
                                            s = CalSpace(s, out headCount);
                                        }
                                        break;
                                    }
                                    else if (s.EndsWith("\n"))
                                    {
                                        s = s.Substring(0, s.LastIndexOf("\n"));
                                        if (isHaveHead)
                                        {
                                            s = s.Substring(offsetLen, s.Length - offsetLen);
                                            s = CalSpace(s, out headCount);
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        if (isHaveHead)
                                        {
                                            s = s.Substring(offsetLen, s.Length - offsetLen);
                                            s = CalSpace(s, out headCount);
                                        }

                                        wordSize = fontMetrics.MeasureText(s);

                                        lineWidth = (int)Math.Ceiling(fontSize * wordSize.Width);

                                    }

                                }
                                // The 5-unit tolerance matches the TextBlock width of pageWidth +
                                // 5 in BuildPageElement. A row wider than that gives back its last
                                // character and is flagged as full.
                                if (lineWidth > pageWidth + 5)
                                {
                                    s = s.Substring(0, s.Length - 1);
                                    isFull = true;
                                }
                            }
                        }
                        // Italic marks the chapter's first paragraph, its title: the row at offset
                        // 0 and each following row until one starts a new paragraph. ReadTxt puts
                        // a line break at the front of every chapter, so the title row is also a
                        // paragraph head.
                        bool isItalic = false;
                        if (startIndex == 0)
                        {
                            isItalic = true;
                            isFirstLine = true;
                        }
                        if (!(startIndex == 0) && isFirstLine)
                        {
                            if (isHaveHead)
                            {
                                isFirstLine = false;
                            }
                            else
                            {
                                isItalic = true;
                            }
                        }

                        WordInfo word = new WordInfo();
                        word.LocationLeft = 20;
                        word.LocationTop = Convert.ToInt32(fontSize + spaceSize.Height) * (i + 1);
                        word.CharacterIndex = startIndex;
                        word.CharacterCount = s.Length;
                        word.Text = s;
                        word.IsItalic = isItalic;
                        word.IsFull = isFull;
                        word.Width = width;
                        // The first row fixes the page's start and progress. Progress is
                        // StartIndex × 100 / TotalCharacterCount to two decimals, so offset 1234
                        // in a 50000-character book gives 2.47%.
                        if (i == 0)
                        {
                            pageinfo.StartIndex = currentNextIndex;

                            pageinfo.Progress = string.Format("{0:F2}%", Math.Round((double)(pageinfo.StartIndex * 100) / bookinfo.TotalCharacterCount, 2));

                            // The page label, used for bookmarks, is the first row's text, or the
                            // book's name plus progress when that row is blank.
                            if (string.IsNullOrEmpty(s.Trim()))
                            {
                                pageinfo.ProgressText = bio.GetShowName(bookinfo.FileName) + ":" + (string.IsNullOrEmpty(pageinfo.Progress) ? "0.00%" : pageinfo.Progress);
                            }
                            else
                            {
                                pageinfo.ProgressText = s.Trim();
                            }
                            pageinfo.IsFirstPage = pageinfo.IsLastPage = false;
                            pageinfo.ChapterIndex = bookinfo.CurrentChapterIndex;
                            pageinfo.ChapterI = bookinfo.CurrentChapterI;
                            if (pageinfo.StartIndex <= 0 && bookinfo.Chapters[pageinfo.ChapterI].IsFirstChapter)
                            {
                                pageinfo.IsFirstPage = true;
                            }

                        }

                        // Converts the shown row back to the source characters it consumed: shown
                        // length, minus the 7-space indent, plus the stripped break and spaces.
                        // Source "\r\n  Hello" shows as seven spaces and "Hello" (12 characters),
                        // so len = 12 − 7 + 2 + 2 = 9, which is the source length.
                        if (isHaveHead)
                        {
                            int len = s.Length - 7 + offsetLen + headCount;
                            currentNextIndex = currentNextIndex + len;
                            startIndex = startIndex + len;
                        }
                        else
                        {
                            currentNextIndex = currentNextIndex + s.Length;
                            startIndex = startIndex + s.Length;
                        }

                        wordInfos.Add(word);
                        // At the end of the chapter, the page ends if this is the book's last
                        // chapter, tested by list position and by number. Otherwise the next
                        // chapter is loaded and the page continues into it from offset 0 after a
                        // blank row.
                        if (isUseUp)
                        {
                            if (bookinfo.CurrentChapterI == bookinfo.TotalChapters - 1)
                            {

                                pageinfo.IsLastPage = true;
                                pageinfo.Progress = "100%";
                                isUseUp = false;
                                break;
                            }

                            if (bookinfo.CurrentChapterIndex == bookinfo.TotalChapters - 1)
                            {
                                pageinfo.IsLastPage = true;
                                pageinfo.Progress = "100%";
                                isUseUp = false;
                                break;
                            }

                            if (!pageinfo.IsLastPage)
                            {
                                bookinfo.CurrentChapterIndex++;
                                bookinfo.CurrentChapterI++;
                                // If the next chapter cannot be read, the counters are put back
                                // and the page ends short at the current chapter's end.
                                int flag = ReadTxt();
                                if (flag == 1)
                                {
                                    startIndex = 0;
                                }
                                else if (flag == 2)
                                {
                                    Progress(true);
                                    Forbidden(true);
                                    isDownNew = true;
                                    break;
                                }
                                else
                                {
                                    bookinfo.CurrentChapterIndex--;
                                    bookinfo.CurrentChapterI--;
                                    break;
                                }
                            }
                        }
                    }

                }

                // The page's end is the next page's start. EndChapterIndex differs from
                // ChapterIndex when the page ran on into the next chapter.
                pageinfo.EndIndex = currentNextIndex;
                pageinfo.EndChapterIndex = bookinfo.CurrentChapterIndex;
                return BuildPageElement();
            }
        }

        /// <summary>
        /// Moves forward layout only; the chapter counters must already match the offset.
        /// </summary>
        public FrameworkElement GetPage(int characterOffset)
        {
            currentNextIndex = characterOffset;
            return GetPage();
        }

        /// <summary>
        /// Moves to a chapter chosen from outside. GetI turns the chapter number into a list
        /// position, and when the offset already lies at or past the next stored chapter's start,
        /// the position moves one chapter on. Clearing isDown makes CheckDownPrev and CheckDownNext
        /// test the chapter again.
        /// </summary>
        public FrameworkElement GetPage(int characterOffset, int chapterIndex)
        {
            isDown = false;
            currentNextIndex = characterOffset;
            if (bookinfo.CurrentChapterIndex != chapterIndex)
            {
                bookinfo.CurrentChapterIndex = chapterIndex;
                bookinfo.CurrentChapterI = GetI(chapterIndex);
                if (bookinfo.CurrentChapterI < bookinfo.Chapters.Count - 1 && currentNextIndex >= bookinfo.Chapters[bookinfo.CurrentChapterI + 1].CharacterIndex)
                {
                    bookinfo.CurrentChapterIndex++;
                    bookinfo.CurrentChapterI++;
                }
                ReadTxt();
            }
            else
            {
                // After a download the file has been rewritten; isDownNew forces the chapter text
                // to be read again even though the chapter did not change.
                if (isDownNew)
                {
                    ReadTxt();
                    isDownNew = false;
                }

            }
            return GetPage();
        }

        /// <summary>
        /// calculate space count and move to begin of string
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="spacing"></param>
        /// <returns></returns>
        public string CalSpace(string txt, out int spacing)
        {
            // Strips every leading half-width space and ideographic space (U+3000) and puts the
            // fixed 7-space indent in front. "  abc" gives seven spaces plus "abc" with spacing 2;
            // an empty string gives just the indent with spacing 0.
            int count = 0;
            while (txt.StartsWith(" ") || txt.StartsWith("　"))
            {
                txt = txt.Substring(1, txt.Length - 1);
                count++;
            }

            txt = paragraphIndent + txt;
            spacing = count;
            return txt;
        }

        /// <summary>
        /// Sets where the previous page must end and lays it out with the current chapter counters.
        /// </summary>
        public FrameworkElement GetPrevPage(int characterOffset)
        {
            currentPrevIndex = characterOffset;
            return GetPrevPage();
        }

        /// <summary>
        /// Switches chapter first when needed, so that currentPrevIndex is measured against the
        /// right chapter's start.
        /// </summary>
        public FrameworkElement GetPrevPage(int characterOffset, int chapterIndex)
        {
            isDown = false;
            if (bookinfo.CurrentChapterIndex != chapterIndex)
            {
                bookinfo.CurrentChapterIndex = chapterIndex;
                bookinfo.CurrentChapterI = GetI(chapterIndex);
                ReadTxt();
            }
            currentPrevIndex = characterOffset;
            return GetPrevPage();
        }

        /// <summary>
        /// Same as the two-argument overload, but passes isshangxia on to choose between the two
        /// backward layouts.
        /// </summary>
        public FrameworkElement GetPrevPage(int characterOffset, int chapterIndex, bool isshangxia)
        {
            isDown = false;
            if (bookinfo.CurrentChapterIndex != chapterIndex)
            {
                bookinfo.CurrentChapterIndex = chapterIndex;
                bookinfo.CurrentChapterI = GetI(chapterIndex);
                ReadTxt();
            }
            currentPrevIndex = characterOffset;
            return GetPrevPage(isshangxia);
        }

        /// <summary>
        /// With isshangxia false this is GetPrevPage(). With true, the page shows every row
        /// GetWordInfos returns, from the first paragraph head in its window up to
        /// currentPrevIndex. It does not trim to lineCount, join the previous chapter or set row
        /// positions, and its first-page test uses the chapter's IsFirstChapter flag.
        /// </summary>
        public FrameworkElement GetPrevPage(bool isshangxia)
        {
            if (!isshangxia)
            {
                return GetPrevPage();
            }
            wordInfos = GetWordInfos();
            if (wordInfos == null || wordInfos.Count <= 0)
            {
                return null;
            }
            pageinfo = new PageInfo();
            pageinfo.EndIndex = currentPrevIndex;
            pageinfo.ChapterI = bookinfo.CurrentChapterI;
            // Row offsets are local to the chapter, so the chapter's start is added back to get
            // the book-wide start.
            pageinfo.StartIndex = wordInfos[0].CharacterIndex + bookinfo.Chapters[bookinfo.CurrentChapterI].CharacterIndex;
            pageinfo.ChapterIndex = bookinfo.CurrentChapterIndex;
            pageinfo.IsFirstPage = false;
            if (pageinfo.StartIndex <= 0)
            {
                if (bookinfo.Chapters[pageinfo.ChapterI].IsFirstChapter)
                {
                    pageinfo.IsFirstPage = true;
                }
                pageinfo.Progress = "0.00%";
            }
            else
            {
                pageinfo.Progress = string.Format("{0:F2}%", Math.Round((double)(pageinfo.StartIndex * 100) / bookinfo.TotalCharacterCount, 2));
            }
            pageinfo.IsLastPage = false;

            if (string.IsNullOrEmpty(wordInfos[0].Text.Trim()))
            {
                pageinfo.ProgressText = bio.GetShowName(bookinfo.FileName) + ":" + (string.IsNullOrEmpty(pageinfo.Progress) ? "0.00%" : pageinfo.Progress);
            }
            else
            {
                pageinfo.ProgressText = wordInfos[0].Text.Trim();
            }
            return BuildPageElement();
        }

        /// <summary>
        /// Lays out the page that ends at currentPrevIndex. Rows come from GetWordInfos. If they
        /// fill less than a page and begin at the chapter's start, the previous stored chapter's
        /// closing rows are put in front, with a blank row between. Only the last lineCount rows
        /// are kept, so the page ends exactly where the following page began.
        /// </summary>
        public FrameworkElement GetPrevPage()
        {
            wordInfos = GetWordInfos();
            if (wordInfos == null || wordInfos.Count <= 0)
            {
                return null;
            }
            pageinfo = new PageInfo();
            pageinfo.EndIndex = currentPrevIndex;
            pageinfo.EndChapterIndex = bookinfo.CurrentChapterIndex;

            if (wordInfos.Count < lineCount)
            {
                if (wordInfos[0].CharacterIndex == 0 && bookinfo.CurrentChapterI > 0)
                {
                    // Setting currentPrevIndex to this chapter's start makes GetWordInfos return
                    // the previous chapter's last rows.
                    currentPrevIndex = bookinfo.Chapters[bookinfo.CurrentChapterI].CharacterIndex;
                    bookinfo.CurrentChapterIndex--;
                    bookinfo.CurrentChapterI--;
                    List<WordInfo> previousChapterLines = ReadTxt() == 1 ? GetWordInfos() : null;
                    if (previousChapterLines == null)
                    {
                        // The earlier chapter is not stored (or cannot be read): the position goes
                        // back to this chapter, and the page keeps only this chapter's lines.
                        bookinfo.CurrentChapterIndex++;
                        bookinfo.CurrentChapterI++;
                        ReadTxt();
                    }
                    else
                    {
                        WordInfo space = new WordInfo();
                        space.LocationLeft = 20;
                        space.CharacterIndex = 0;
                        space.CharacterCount = 0;
                        space.Text = " ";
                        previousChapterLines.Add(space);
                        previousChapterLines.AddRange(wordInfos);
                        wordInfos = previousChapterLines;
                        
                    }
                }
            }
            // Rows are dropped from the front, so the page keeps the rows nearest its end offset.
            while (wordInfos.Count > lineCount)
            {
                wordInfos.Remove(wordInfos[0]);
            }
            // Rows are stacked again from the top, since trimming and joining changed their order.
            for (int i = 0; i < wordInfos.Count; i++)
            {
                wordInfos[i].LocationTop = Convert.ToInt32(fontSize + spaceSize.Height) * (i + 1);
            }
            pageinfo.ChapterI = bookinfo.CurrentChapterI;
            // After a join, CurrentChapterI points at the earlier chapter, whose rows come first,
            // so the sum still gives the page's true start.
            pageinfo.StartIndex = wordInfos[0].CharacterIndex + bookinfo.Chapters[bookinfo.CurrentChapterI].CharacterIndex;
            pageinfo.ChapterIndex = bookinfo.CurrentChapterIndex;
            pageinfo.IsFirstPage = false;
            if (pageinfo.StartIndex <= 0)
            {
                // Unlike GetPage and the isshangxia layout, the first-page test here checks for
                // chapter number 0.
                if (pageinfo.ChapterIndex == 0)
                {
                    pageinfo.IsFirstPage = true;
                }
                pageinfo.Progress = "0.00%";
            }
            else
            {
                pageinfo.Progress = string.Format("{0:F2}%", Math.Round((double)(pageinfo.StartIndex * 100) / bookinfo.TotalCharacterCount, 2));
            }
            pageinfo.IsLastPage = false;

            if (string.IsNullOrEmpty(wordInfos[0].Text.Trim()))
            {
                pageinfo.ProgressText = bio.GetShowName(bookinfo.FileName) + ":" + (string.IsNullOrEmpty(pageinfo.Progress) ? "0.00%" : pageinfo.Progress);
            }
            else
            {
                pageinfo.ProgressText = wordInfos[0].Text.Trim();
            }
            return BuildPageElement();
        }

        /// <summary>
        /// Set when a download finishes; GetPage(offset, chapter) reads the chapter text once more
        /// and clears it.
        /// </summary>
        private bool isDownNew = false;
        /// <summary>
        /// Chapter numbers waiting for a background download. Check adds to it and DownNext2 takes
        /// from it, both while holding its lock.
        /// </summary>
        private Queue<int> queue = new Queue<int>();
        /// <summary>
        /// Chapter number being downloaded now, or -2 when there is none.
        /// </summary>
        public int CurrentDownIndex = -2;
        /// <summary>
        /// True from the moment CheckDownNext starts a download until UIOperate runs; meanwhile
        /// further requests only show a wait message.
        /// </summary>
        public bool BeforeDown = false;
        /// <summary>
        /// Set when a forward turn had to wait for a download that was already running;
        /// ReloadChapter then replays the turn through Animal.
        /// </summary>
        private bool isNextAnimal = false;

        /// <summary>
        /// Lays out rows of the current chapter that end at currentPrevIndex, starting from a
        /// paragraph head so the rows break where forward layout broke them. A request at or before
        /// the chapter's start moves to the previous stored chapter. Returns null when that chapter
        /// cannot be read, and an empty list in the first stored chapter.
        /// </summary>
        public List<WordInfo> GetWordInfos()
        {
            if (CurrentTxt == null)
            {
                ReadTxt();
            }

            int startIndex = 0;
            if (bookinfo.CurrentChapterI >= bookinfo.Chapters.Count)
            {
                return new List<WordInfo>();
            }
            startIndex = currentPrevIndex - bookinfo.Chapters[bookinfo.CurrentChapterI].CharacterIndex;

            // Offset 1 just after a lone carriage return that ReadTxt moved to the front counts as
            // the chapter's start.
            if (startIndex == 1 && CurrentTxt.Substring(0, 1) == "\r")
            {
                startIndex = 0;
            }
            if (startIndex <= 0)
            {
                if (bookinfo.CurrentChapterI > 0)
                {
                    bookinfo.CurrentChapterIndex--;
                    bookinfo.CurrentChapterI--;
                    int flag = ReadTxt();
                    if (flag == 0)
                    {
                        bookinfo.CurrentChapterIndex++;
                        bookinfo.CurrentChapterI++;
                        return null;
                    }
                    // Recomputed against the earlier chapter; if it is still not positive, the
                    // move is undone and the original chapter is read again.
                    startIndex = currentPrevIndex - bookinfo.Chapters[bookinfo.CurrentChapterI].CharacterIndex;
                    if(startIndex <= 0)
                    {
                        bookinfo.CurrentChapterIndex++;
                        bookinfo.CurrentChapterI++;
                        ReadTxt();
                    }
                }
                else
                {

                    return new List<WordInfo>();
                }
            }
            if (startIndex > CurrentTxt.Length)
            {
                startIndex = CurrentTxt.Length;
            }
            // At most three pages' worth of text before the end is laid out. With lineSize 17 and
            // lineCount 16 that is 816 characters, or fewer near the chapter's start.
            int off = lineSize * lineCount * 3;
            if (startIndex < off)
            {
                off = startIndex;
            }

            string wordlist = CurrentTxt.Substring(startIndex - off, off);
            // The window is cut to begin at its first line break, so layout starts at a paragraph
            // head just as forward layout would; a window with no break is used from its first
            // character.
            if (wordlist.Contains("\r\n"))
            {
                wordlist = wordlist.Substring(wordlist.IndexOf("\r\n"));
            }
            else if (wordlist.Contains("\n"))
            {
                wordlist = wordlist.Substring(wordlist.IndexOf("\n"));
            }
            else if (wordlist.Contains("\r"))
            {
                wordlist = wordlist.Substring(wordlist.IndexOf("\r"));
            }
            // From here on, startIndex − off is the chapter offset of the row being built: off is
            // the window length, and startIndex grows with each row.
            off = wordlist.Length;
            int startIndex2 = 0;
            List<WordInfo> list = new List<WordInfo>();
            bool isFirstLine = false;
            // The loop stops at the window's end or after 201 rows.
            for (int i = 0; i <= 200; i++)
            {
                bool isFull = false;
                double width = 0;
                string line = string.Empty;
                bool isUseUp = false;
                int count = 0;
                if (startIndex2 >= wordlist.Length)
                {
                    break;
                }
                int sL = lineSize;
                if (wordlist.Length > startIndex2 + lineSize)
                {

                }
                else
                {
                    // The window's last row: its breaks are still cut below, but it is not grown
                    // by measuring.
                    sL = wordlist.Length - startIndex2;
                    isUseUp = true;
                }
                line = wordlist.Substring(startIndex2, sL);
                bool isHaveHead = false;
                int offsetLen = 0;
                if (line.StartsWith("\r\n"))
                {
                    isHaveHead = true;
                    offsetLen = 2;
                    line = line.Substring(offsetLen, line.Length - offsetLen);
                    line = CalSpace(line, out count);
                }
                else if (line.StartsWith("\n"))
                {
                    isHaveHead = true;
                    offsetLen = 1;
                    line = line.Substring(offsetLen, line.Length - offsetLen);
                    line = CalSpace(line, out count);
                }
                else if (line.StartsWith("\r"))
                {
                    isHaveHead = true;
                    offsetLen = 1;
                    line = line.Substring(offsetLen, line.Length - offsetLen);
                    line = CalSpace(line, out count);
                }
                if (line.Contains("\r\n"))
                {
                    line = line.Substring(0, line.IndexOf("\r\n"));
                }
                else if (line.Contains("\n"))
                {
                    line = line.Substring(0, line.IndexOf("\n"));
                }
                else if (line.Contains("\r"))
                {
                    line = line.Substring(0, line.IndexOf("\r"));
                }
                else
                {
                    // Growth and the +5 tolerance follow the same rules as in GetPage.
                    if (!isUseUp)
                    {
                        Size measuredSize = fontMetrics.MeasureText(line);
                        int lineWidth = (int)Math.Ceiling(fontSize * measuredSize.Width);

                        int length = lineSize;
                        while (lineWidth < pageWidth)
                        {
                            width = lineWidth;
                            length++;
                            if (startIndex2 + length > wordlist.Length)
                            {
                                isUseUp = true;
                                break;
                            }
                            line = wordlist.Substring(startIndex2, length);
                            if (line.EndsWith("\r"))
                            {
                                line = line.Substring(0, line.LastIndexOf("\r"));
                                if (isHaveHead)
                                {
                                    line = line.Substring(offsetLen, line.Length - offsetLen);
                                    line = CalSpace(line, out count);
                                }
                                break;
                            }
                            else if (line.EndsWith("\n"))
                            {
                                line = line.Substring(0, line.LastIndexOf("\n"));
                                if (isHaveHead)
                                {
                                    line = line.Substring(offsetLen, line.Length - offsetLen);
                                    line = CalSpace(line, out count);
                                }
                                break;
                            }
                            else
                            {
                                if (isHaveHead)
                                {
                                    line = line.Substring(offsetLen, line.Length - offsetLen);
                                    line = CalSpace(line, out count);
                                }


                                measuredSize = fontMetrics.MeasureText(line);
                                lineWidth = (int)Math.Ceiling(fontSize * measuredSize.Width);

                            }

                        }
                        if (lineWidth > pageWidth + 5)
                        {
                            line = line.Substring(0, line.Length - 1);
                            isFull = true;
                        }
                    }
                }
                bool isItalic = false;
                // Title rows are italic only when the window starts at the chapter's beginning.
                if (startIndex - off == 0 && startIndex2 == 0)
                {
                    isItalic = true;
                    isFirstLine = true;
                }
                if (!(startIndex2 == 0))
                {
                    if (isFirstLine)
                    {
                        if (isHaveHead)
                        {
                            isFirstLine = false;
                        }
                        else
                        {
                            isItalic = true;
                        }

                    }
                }

                WordInfo word = new WordInfo();
                word.LocationLeft = 20;
                word.CharacterIndex = startIndex - off;
                word.CharacterCount = line.Length;
                word.IsItalic = isItalic;

                word.Text = line;
                // Same source-length correction as in GetPage: shown length, minus the indent,
                // plus the stripped break and spaces.
                if (isHaveHead)
                {
                    int len = line.Length - 7 + offsetLen + count;
                    startIndex = startIndex + len;
                    startIndex2 = startIndex2 + len;
                }
                else
                {
                    startIndex = startIndex + line.Length;
                    startIndex2 = startIndex2 + line.Length;
                }
                list.Add(word);
            }
            return list;
        }

        /// <summary>
        /// after calculate ,create the ui
        /// </summary>
        /// <returns></returns>
        private FrameworkElement BuildPageElement()
        {
            // Turns the rows into a StackPanel with one TextBlock per row, each lineHeight tall.
            // The PageInfo goes into the panel's Tag and each WordInfo into its TextBlock's Tag,
            // so positions can be read back from the element.
            if (wordInfos.Count == 0)
            {
                return null;
            }
            StackPanel page = new StackPanel();
            page.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            page.Width = pageSize.Width;
            page.Height = pageSize.Height;
            page.Tag = pageinfo;
            // With 左右滑动, every page is padded to lineCount rows. With other transitions, only the
            // book's final page is padded, found by its end offset equalling the end of the
            // current chapter while the end chapter is the last one.
            if (theme.PageTransition == TransitionWay.左右滑动)
            {
                while (wordInfos.Count < lineCount)
                {
                    WordInfo space = new WordInfo();
                    space.Text = " ";
                    wordInfos.Add(space);
                }
            }
            else
            {
                if (CurrentTxt.Length + bookinfo.Chapters[bookinfo.CurrentChapterI].CharacterIndex == pageinfo.EndIndex && bookinfo.TotalChapters == pageinfo.EndChapterIndex + 1)
                {
                    while (wordInfos.Count < lineCount)
                    {
                        WordInfo space = new WordInfo();
                        space.Text = " ";
                        wordInfos.Add(space);
                    }
                }
            }
            foreach (var wordInfo in wordInfos)
            {
                TextBlock word = new TextBlock();

                word.Text = wordInfo.Text;
                word.FontFamily = fontMetrics.Font.FontFamily;
                word.FontSize = fontSize;
                // Matches the + 5 tolerance used when the rows were measured.
                word.Width = pageWidth + 5;
                word.TextAlignment = TextAlignment.Left;
                word.VerticalAlignment = VerticalAlignment.Center;
                word.Height = lineHeight;
                word.Tag = wordInfo;
                word.Margin = new Thickness(0, 0, 0, 0);
                word.Foreground = new SolidColorBrush(theme.Foreground);
                page.Children.Add(word);
            }
            // Clearing the rows and replacing pageinfo keeps the next layout from changing the
            // objects the element now holds.
            wordInfos.Clear();
            pageinfo = new PageInfo();
            return page;
        }

        /// <summary>
        /// Inserts count spaces, one before each of the last count characters: "abcd" with count 2
        /// becomes "ab c d". A count above FirstLineIndent returns the text unchanged.
        /// </summary>
        private string AddSpace(string txt, int count)
        {
            if (count > FirstLineIndent)
            {
                return txt;
            }

            for (int i = 0; i < count; i++)
            {
                txt = txt.Insert(txt.Length - 2 * i - 1, " ");
            }
            return txt;
        }

        public void BuildChapters(List<Galdalio.elleRia.EBK3.ChapterListModel> list)
        {
            int curOffset = 0;
            if (list == null)
            {
                return;
            }
            int oldIndex = -2;
            int sameindexcnt = 0;
            for (int i = 0; i < list.Count; i++)
            {
                ChapterListModel c = list[i];
                if (oldIndex == c.chapter_index1)
                {
                    sameindexcnt++;
                }
                else
                {
                    ChapterInfo cptInfo = new ChapterInfo();
                    cptInfo.CharacterIndex = curOffset / 2;
                    cptInfo.ChapterIndex = c.chapter_index1;
                    // The saved chapter number is matched to its new position, and the reading
                    // offset is reset to that chapter's start.
                    if (cptInfo.ChapterIndex == bookinfo.CurrentChapterIndex)
                    {
                        bookinfo.CurrentChapterI = i - sameindexcnt;

                        bookinfo.CurrentCharacterOffset = curOffset / 2;
                    }
                    if (cptInfo.ChapterIndex == 0)
                    {
                        cptInfo.IsFirstChapter = true;
                    }
                    else
                    {
                        cptInfo.IsFirstChapter = false;
                    }
                    cptInfo.IsLastChapter = false;
                    cptInfo.I = i - sameindexcnt;
                    cptInfo.Title = c.chapter_name_data8;

                    bookinfo.Chapters.Add(cptInfo);
                    curOffset = curOffset + c.chapter_content_decompress_length6;
                    oldIndex = cptInfo.ChapterIndex;
                }
            }
            // The list's last entry is flagged as the last stored chapter.
            bookinfo.Chapters[bookinfo.Chapters.Count - 1].IsLastChapter = true;
            bookinfo.TotalCharacterCount = curOffset / 2;
            // TotalChapters can only grow here; the server count in down may also set it.
            if (bookinfo.TotalChapters < bookinfo.Chapters.Count)
            {
                bookinfo.TotalChapters = bookinfo.Chapters.Count;
            }
        }

        /// <summary>
        /// Also passed to DownloadBook.downOneChapter as a callback.
        /// </summary>
        public void Close()
        {
            if (ebk3Book != null)
            {
                ebk3Book.EBK3Close();
            }
        }

        /// <summary>
        /// Refuses a duplicate, matched by label or by start offset, and returns false. Otherwise
        /// it records the page's chapter, title, offset, label and progress and saves the settings
        /// at once.
        /// </summary>
        public bool SaveMark(PageInfo currentPageInfo)
        {
            foreach (var item in bookinfo.Bookmarks)
            {
                if (item.Label == currentPageInfo.ProgressText || item.CharacterOffset == currentPageInfo.StartIndex)
                {
                    return false;
                }
            }
            Bookmark bookmark = new Bookmark();
            bookmark.ChapterIndex = currentPageInfo.ChapterIndex;
            bookmark.ChapterTitle = bookinfo.Chapters[currentPageInfo.ChapterI].Title;
            bookmark.CharacterOffset = currentPageInfo.StartIndex;
            bookmark.DateTime = DateTime.Now;
            bookmark.Label = currentPageInfo.ProgressText;
            bookmark.Percentage = currentPageInfo.Progress;
            bookinfo.Bookmarks.Add(bookmark);

            bio.SaveSetting(bookinfo);
            return true;
        }

        /// <summary>
        /// Matches on the exact start offset only.
        /// </summary>
        public bool HasMark(int startIndex)
        {
            foreach (var item in bookinfo.Bookmarks)
            {
                if (item.CharacterOffset == startIndex)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetTheme(Theme theme)
        {
            this.theme = theme;
        }

        /// <summary>
        /// An estimate of characters per page, based on the first-guess line length.
        /// </summary>
        public int PageContainsCount()
        {
            return lineCount * lineSize;
        }

        /// <summary>
        /// check weather need download and put chater index to the download queue
        /// </summary>
        private void Check()
        {

            // The next chapter is a download candidate when the current one is the only or the
            // last stored chapter, or when the next stored entry is not the next number (a gap).
            if (bookinfo.Chapters.Count == 1 || bookinfo.CurrentChapterI == bookinfo.Chapters.Count - 1 || bookinfo.Chapters[bookinfo.CurrentChapterI + 1].ChapterIndex != bookinfo.CurrentChapterIndex + 1)
            {
                // The download threads take entries off the queue under this lock.
                lock (queue)
                if ((!queue.Contains(bookinfo.CurrentChapterIndex + 1)) && CurrentDownIndex != bookinfo.CurrentChapterIndex + 1)
                {
                    // Skipped when the chapter is already queued, already downloading or already
                    // in the file.
                    if (!HasChapter(bookinfo.CurrentChapterIndex + 1))
                    {
                        queue.Enqueue(bookinfo.CurrentChapterIndex + 1);
                    }
                }
            }

            // When every chapter is stored, the book list's update marker for this book is hidden;
            // if the book list has no entry for it, First throws and the exception is ignored.
            if (bookinfo.Chapters.Count == bookinfo.TotalChapters)
            {
                if (bookinfo.TotalChapters > 1)
                {
                    if (bookinfo.FileName == "《近身保镖》.ebk3" && bookinfo.Chapters.Count == 26 || bookinfo.FileName == "《三个皇上一个妃》.ebk3" && bookinfo.Chapters.Count == 20)
                    {
                        
                    }
                    else
                    {
                        try
                        {
                            BookList.DataCollection.Where(o => o.BookFileName == CurrentBookInfo.bookinfo.FileName).First().UpdateImageVisibility = Visibility.Collapsed;
                        }
                        catch (Exception e1)
                        {

                        }
                    }
                }
            }



            // Each call starts one background thread while the queue is not empty; DownNext2 takes
            // one entry per thread.
            if (queue.Count < 1)
            {
                return;
            }
            else
            {
                Thread th = new Thread(DownNext2);
                th.IsBackground = true;
                th.Start();
            }
        }

        /// <summary>
        /// get next chapter content
        /// </summary>
        private void DownNext2()
        {
            // Check starts one thread per chapter read, so several can reach the queue at once.
            lock (queue)
            if (queue.Count < 1)
            {

            }
            else
            {
                // Without a network, every queued chapter is dropped rather than kept for later.
                // Otherwise the first queued chapter goes to down, with Pro as its completion
                // callback.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    this.queue.Clear();
                    return;
                }
                if (queue.Count > 0)
                {
                    Pro(true);
                    down(queue.Dequeue(), Pro);
                }
            }
        }

        /// <summary>
        /// Same hand-off as DownNext2, but for a single chapter number and with UIOperate as the
        /// completion callback, so page turning stays blocked meanwhile.
        /// </summary>
        private void DownNext(object o)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                UIOperate(true);
                down(o, UIOperate);
            }
        }

        /// <summary>
        /// Downloads chapter number o after asking the server how many chapters exist. A second
        /// request for the chapter already in flight returns at once. The server count updates and
        /// saves TotalChapters, and a chapter past that count or already in the file ends with
        /// del(false).
        /// </summary>
        private void down(object o, ShowDel del)
        {
            int chapterCnt = 0;
            int i = (int)o;
            if (QueryDown)
            {
                if (CurrentDownIndex == i)
                {
                    return;
                }
            }
            QueryDown = true;
            CurrentDownIndex = i;
            WebClient wbClient = new WebClient();
            wbClient.DownloadStringAsync(new Uri(ChapterCountUrl + bookinfo.ID, UriKind.RelativeOrAbsolute));
            wbClient.DownloadStringCompleted += (sender, e) =>
            {
                try
                {
                    if (e.Error == null)
                    {
                        chapterCnt = int.Parse(XElement.Parse(e.Result).Element("chapterCnt").Value);
                        if (chapterCnt != 0 && bookinfo.TotalChapters != chapterCnt)
                        {
                            bookinfo.TotalChapters = chapterCnt;
                            bio.SaveSetting(bookinfo);
                        }
                        if (i > chapterCnt - 1)
                        {
                            del(false);
                            return;
                        }
                        if (HasChapter(i))
                        {
                            del(false);
                            return;
                        }

                        DownloadBook downloadlib = new DownloadBook();
                        // The reader is closed before DownloadBook runs, and ReloadChapter opens
                        // the file again afterwards. The chapter is passed as i + 1.
                        ebk3Book.EBK3Close();
                        // IsJump skips one background download and is cleared when used.
                        if (IsJump == false)
                        {
                            downloadlib.downOneChapter(bookinfo.FileName, bookinfo.ID, i + 1, ReloadChapter, Close, del, false);
                        }
                        else
                        {
                            IsJump = false;
                            del(false);
                        }
                    }
                    else
                    {
                        chapterCnt = 0;
                        del(false);
                    }
                }
                catch (Exception)
                {
                    // Any failure, including a count that cannot be parsed, leaves a new reader in
                    // place and clears the busy state; the message is shown on the UI thread.
                    ebk3Book = new Ebk3Open();
                    del(false);
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        CommonHelper.Toast(CommonHelper.ToastTitle, "下载失败");
                    });
                }
            };
        }

        /// <summary>
        /// Runs on the UI thread after a background download. It reads the updated chapter list,
        /// rebuilds the chapter table, saves it and publishes it to CurrentBookInfo. Pro(false)
        /// then clears the download state, and a forward turn that was waiting (isNextAnimal) is
        /// replayed through Animal. A failure while reading the list is ignored, and the settings
        /// are still saved.
        /// </summary>
        public void ReloadChapter()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                (ebk3Book) = new Ebk3Open();
                try
                {
                    ebk3Book.EBK3Open(bookinfo.FileName);
                    List<ChapterListModel> chapterList = ebk3Book.EBK3GetChapterList();
                    ebk3Book.EBK3Close();
                    // The field is left holding a new reader that is not opened here.
                    ebk3Book = new Ebk3Open();
                    bookinfo.Chapters.Clear();
                    BuildChapters(chapterList);
                }
                catch (Exception e1)
                {

                }
                bio.SaveSetting(bookinfo);
                CurrentBookInfo.bookinfo = bookinfo;//update book info to settingpage
                Pro(false);
                if (isNextAnimal)
                {
                    Animal();
                    Forbidden(false);
                    isNextAnimal = false;
                }
            }
            );
        }

        /// <summary>
        /// Busy switch for user-requested downloads: true blocks page turning and shows progress,
        /// and false also clears QueryDown and CurrentDownIndex. BeforeDown is cleared either way.
        /// </summary>
        public void UIOperate(bool b)
        {
            if (!b)
            {
                QueryDown = b;
                CurrentDownIndex = -2;
            }
            BeforeDown = false;
            Forbidden(b);
            Progress(b);
        }

        /// <summary>
        /// Completion callback for background downloads. It hides progress every time, and with
        /// false it also clears the in-flight markers. If CurrentBookInfo.Judge is set, Judge runs
        /// on the UI thread; otherwise page turning is re-enabled directly.
        /// </summary>
        public void Pro(bool b)
        {
            if (!b)
            {
                QueryDown = b;
                CurrentDownIndex = -2;
            }
            Progress(false);

            if (CurrentBookInfo.Judge != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    CurrentBookInfo.Judge();
                }
               );
            }
            else
            {
                Forbidden(false);
            }
        }

        /// <summary>
        /// Relies on Chapters being in ascending chapter-number order, as BuildChapters adds them:
        /// the scan stops at the first larger number.
        /// </summary>
        private bool HasChapter(int index)
        {
            for (int i = 0; i < bookinfo.Chapters.Count; i++)
            {
                if (bookinfo.Chapters[i].ChapterIndex == index)
                {
                    return true;
                }
                if (bookinfo.Chapters[i].ChapterIndex > index)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether a backward turn into chapterIndex can go ahead. Returns true with the
        /// saved offset when a download has just finished or the chapter is stored. Otherwise it
        /// returns false with offset 0, and the caller waits: either a queued or running download
        /// completes, or this method starts one and ReloadChapter2 later calls animal.
        /// </summary>
        public bool CheckDownPrev(int chapterIndex, out int offset, AllDel animal)
        {
            Animal = animal;
            if (isDown)
            {
                offset = bookinfo.CurrentCharacterOffset;
                return true;
            }
            if (queue.Contains(chapterIndex) || CurrentDownIndex == chapterIndex)
            {
                Progress(true);
                CommonHelper.Toast("下载中,请稍候...", 1000);
                offset = 0;
                return false;
            }
            if (HasChapter(chapterIndex))
            {
                offset = bookinfo.CurrentCharacterOffset;
                return true;
            }
            if (BeforeDown)
            {
                offset = 0;
                Progress(true);
                CommonHelper.Toast("下载中,请稍候...", 1000);
                return false;
            }
            if (NetworkInterface.GetIsNetworkAvailable())
            {

                UIOperate(true);
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    CommonHelper.Toast(CommonHelper.ToastTitle, "开始下载，请稍后...");
                });
                int chapterCnt = 0;
                WebClient wbClient = new WebClient();
                wbClient.DownloadStringAsync(new Uri(ChapterCountUrl + bookinfo.ID, UriKind.RelativeOrAbsolute));
                wbClient.DownloadStringCompleted += (sender, e) =>
                {
                    if (e.Error == null)
                    {
                        // A reply that is not the count (a maintenance or error page) counts as
                        // no chapters, so the busy state is cleared below.
                        try
                        {
                            chapterCnt = int.Parse(XElement.Parse(e.Result).Element("chapterCnt").Value);
                        }
                        catch (Exception)
                        {
                            chapterCnt = 0;
                        }
                        // A download starts only when the server has more chapters than are
                        // stored; any running book download is cancelled first.
                        if (chapterCnt > this.bookinfo.Chapters.Count)
                        {
                            DownloadBook downloadlib = new DownloadBook();
                            ebk3Book.EBK3Close();
                            try
                            {
                                if (CurrentBookInfo.bookinfo.Client != null)
                                {
                                    CurrentBookInfo.bookinfo.Client.CancelAsync();
                                    CurrentBookInfo.bookinfo.Client = null;
                                }
                                downloadlib.downOneChapter(bookinfo.FileName, bookinfo.ID, chapterIndex + 1, ReloadChapter2, Close, UIOperate, true);
                            }
                            catch (Exception e3)
                            {
                                ebk3Book = new Ebk3Open();
                                UIOperate(false);
                            }
                        }
                        else
                        {
                            UIOperate(false);
                        }
                    }
                    else
                    {
                        chapterCnt = 0;
                        UIOperate(false);
                    }
                };
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    CommonHelper.Toast(CommonHelper.ToastTitle, "网络连接失败");
                });
            }
            // Every path that reaches here returns false; the turn resumes through the animal
            // callback once ReloadChapter2 runs.
            offset = 0;
            return false;
        }

        public AllDel Animal { get; set; }

        /// <summary>
        /// Forward counterpart of CheckDownPrev. Chapters at or past TotalChapters are refused
        /// without a download. BeforeDown is set when a request starts, so later turns only show a
        /// wait message until UIOperate clears it. Turns that wait on an existing download set
        /// isNextAnimal, so ReloadChapter replays them.
        /// </summary>
        public bool CheckDownNext(int chapterIndex, AllDel animal)
        {
            Animal = animal;
            if (isDown)
            {
                return true;
            }
            if (HasChapter(chapterIndex))
            {
                return true;
            }
            if (queue.Contains(chapterIndex) || CurrentDownIndex == chapterIndex)
            {
                Progress(true);
                Forbidden(true);
                isNextAnimal = true;
                if (theme.PageTransition == TransitionWay.左右滑动)
                {
                    CommonHelper.Toast("下载中,请稍候...", 1000);
                }
                return false;
            }
            if (chapterIndex >= bookinfo.TotalChapters)
            {
                return false;
            }
            if (BeforeDown)
            {
                Progress(true);
                Forbidden(true);
                isNextAnimal = true;
                CommonHelper.Toast("下载中,请稍候。", 1000);
                return false;
            }
            if (NetworkInterface.GetIsNetworkAvailable())
            {

                UIOperate(true);
                BeforeDown = true;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    CommonHelper.Toast(CommonHelper.ToastTitle, "开始下载，请稍后。");
                });
                int chapterCnt = 0;
                WebClient wbClient = new WebClient();
                wbClient.DownloadStringAsync(new Uri(ChapterCountUrl + bookinfo.ID, UriKind.RelativeOrAbsolute));
                wbClient.DownloadStringCompleted += (sender, e) =>
                {
                    if (e.Error == null)
                    {
                        // A reply that is not the count (a maintenance or error page) counts as
                        // no chapters, so the busy state is cleared below.
                        try
                        {
                            chapterCnt = int.Parse(XElement.Parse(e.Result).Element("chapterCnt").Value);
                        }
                        catch (Exception)
                        {
                            chapterCnt = 0;
                        }
                        if (chapterCnt > this.bookinfo.Chapters.Count)
                        {
                            DownloadBook downloadlib = new DownloadBook();
                            ebk3Book.EBK3Close();
                            try
                            {
                                // Another download of the same chapter started while the count was
                                // being fetched, so this one is dropped.
                                if (QueryDown)
                                {
                                    if (queue.Contains(chapterIndex) || CurrentDownIndex == chapterIndex)
                                    {
                                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                                        {
                                            CommonHelper.Toast(CommonHelper.ToastTitle, "下载中，请稍候。");
                                        });
                                        UIOperate(false);
                                        return;
                                    }
                                }
                                // QueryDown marks the download as in flight, so down skips the
                                // same chapter.
                                QueryDown = true;
                                downloadlib.downOneChapter(bookinfo.FileName, bookinfo.ID, chapterIndex + 1, ReloadChapter2, Close, UIOperate, true);
                            }
                            catch (Exception e3)
                            {
                                ebk3Book = new Ebk3Open();
                                UIOperate(false);
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    CommonHelper.Toast(CommonHelper.ToastTitle, "下载失败");
                                });
                            }
                        }
                        else
                        {
                            UIOperate(false);
                        }
                    }
                    else
                    {
                        chapterCnt = 0;
                        UIOperate(false);
                    }
                };
            }
            else
            {
                CommonHelper.Toast(CommonHelper.ToastTitle, "网络连接失败");
            }
            return false;
        }

        /// <summary>
        /// UI-thread completion for user-requested downloads. It rebuilds the chapter table as
        /// ReloadChapter does, but without catching failures, then clears the busy state. It sets
        /// isDown so the next CheckDownPrev or CheckDownNext succeeds, and isDownNew so the next
        /// GetPage(offset, chapter) reads the text again. It moves currentPrevIndex to
        /// bookinfo.CurrentCharacterOffset, which BuildChapters resets to the current chapter's
        /// start when that chapter is listed, and calls Animal to resume the turn.
        /// </summary>
        public void ReloadChapter2()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                (ebk3Book) = new Ebk3Open();
                ebk3Book.EBK3Open(bookinfo.FileName);
                List<ChapterListModel> chapterList = ebk3Book.EBK3GetChapterList();
                ebk3Book.EBK3Close();
                ebk3Book = new Ebk3Open();
                bookinfo.Chapters.Clear();
                BuildChapters(chapterList);
                bio.SaveSetting(bookinfo);
                CurrentBookInfo.bookinfo = bookinfo;//update book info to settingpage
                Pro(false);
                UIOperate(false);
                isDown = true;
                isDownNew = true;
                BeforeDown = false;
                currentPrevIndex = bookinfo.CurrentCharacterOffset;
                Animal();
            }
            );
        }

        /// <summary>
        /// Returns 0 for every offset.
        /// </summary>
        public int Cal(int offset)
        {

            return 0;
        }

        /// <summary>
        /// When true, the next background download in down is skipped and the flag is cleared.
        /// </summary>
        public bool IsJump { get; set; }

        public void SetIsJump(bool b)
        {
            IsJump = b;
        }

    }
}
