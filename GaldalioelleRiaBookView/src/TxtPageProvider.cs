/*
 * Pages a plain-text book kept in isolated storage. The constructor loads the file, turns
 * non-UTF-16 text into UTF-16 little-endian with a leading FF FE mark and rewrites the file, finds
 * chapter headings once, and derives line metrics from the font. The whole book stays in bytes.
 * ReadTxt decodes a 5120-byte window of it into CurrentTxt, and offsets are UTF-16 character
 * indexes, so a byte position is computed as offset × 2. GetPage lays out lines forward from
 * currentNextIndex and advances it, while GetPrevPage lays out the lines ending at
 * currentPrevIndex. Both fill the shared wordInfos and pageinfo fields, which BuildPageElement
 * turns into a StackPanel of TextBlocks and then resets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Galdalio.elleRia.ViewModel;

namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// 页面数据提供
    /// </summary>
    public class TxtPageProvider : IPageProvider
    {
        /// <summary>
        /// Persists the book settings; the constructor and SaveMark call SaveSetting on it after
        /// changing chapters or bookmarks.
        /// </summary>
        private BookInfoOpera bio = new BookInfoOpera();
        /// <summary>
        /// Measures text for line fitting. SetFont replaces it when the font family changes, and
        /// BuildPageElement reads its font family for every TextBlock.
        /// </summary>
        private FontMetrics fontMetrics = new FontMetrics(new Font());
        /// <summary>
        /// Lines of the page being built. GetPage appends to it, GetPrevPage replaces it, and
        /// BuildPageElement pads, renders and clears it, so it is empty between pages.
        /// </summary>
        private List<WordInfo> wordInfos = new List<WordInfo>();
        /// <summary>
        /// Metadata of the page being built; BuildPageElement hands it out in the panel's Tag and
        /// starts a new instance.
        /// </summary>
        private PageInfo pageinfo = new PageInfo();
        private double fontHeight = 0;


        


        /// <summary>
        /// Seven spaces that CalSpace puts before a paragraph's first line. Its length 7 is
        /// subtracted when offsets advance, and a line equal to it alone marks an empty paragraph,
        /// which is skipped.
        /// </summary>
        private string paragraphIndent = "       ";
        /// <summary>
        /// Largest count AddSpace pads; a larger count returns the text unchanged.
        /// </summary>
        private const int FirstLineIndent = 3;
        private const double ParagraphSpacing = 1.0 / 3;
        /// <summary>
        /// Offset of the next character GetPage lays out. GetPage advances it by what each line
        /// consumes, and ReadTxt starts its window here.
        /// </summary>
        private int currentNextIndex = 0;
        /// <summary>
        /// Offset at which the page built by GetPrevPage ends; GetWordInfos lays out the text
        /// before it.
        /// </summary>
        private int currentPrevIndex = 0;
        /// <summary>
        /// Pixel height of one line, set by LoadFont; lineCount is the page height divided by it.
        /// </summary>
        private int lineHeight = 0;
        private int spaceWidth = 0;
        private Theme theme;
        private double pageWidth = 0;
        private Size pageSize;
        private double fontSize;
        /// <summary>
        /// Characters tried first on each line and the number of lines per page, both set by
        /// LoadFont.
        /// </summary>
        private int lineSize = 0;
        private int lineCount = 0;
        private Color fontColor;
        private Size spaceSize;
        private Stream stream;
        private System.Text.Encoding encod;
        /// <summary>
        /// Whole book as UTF-16 little-endian bytes once the constructor finishes, so character
        /// offset n starts at byte 2n.
        /// </summary>
        private byte[] bytes;
        private BookInfo bookInfo;
        /// <summary>
        /// Decoded window of the book. With currentTextIndex, a book offset maps to window position
        /// offset - currentTextIndex.
        /// </summary>
        private string currentText;
        private int currentTextIndex;
        private bool isJump;
        /// <summary>
        /// Set by ReadTxt when the window reaches the end of bytes; GetPage then stops refilling
        /// and cuts the last line to what is left.
        /// </summary>
        private bool isLastTxt = false;

        public BookInfo bookinfo
        {
            get { return bookInfo; }
            protected set { bookInfo = value; }
        }

        /// <summary>
        /// 当前文本块内容
        /// </summary>
        public string CurrentTxt
        {
            get
            {
                return currentText;
            }
            set
            {
                currentText = value;
            }
        }
        /// <summary>
        /// 读取的txt的索引
        /// </summary>
        public int CurrentTxtIndex
        {
            get
            {
                return currentTextIndex;
            }
            set
            {
                currentTextIndex = value;
            }
        }
        /// <summary>
        /// 判断书籍是否能够被程序接受
        /// </summary>
        public static bool Read(string bookfilename)
        {
            // Checks only the size: a file of at most 10 × 1024 × 1024 = 10,485,760 bytes is
            // accepted and a larger one is refused. FileMode.Open throws when the file does not
            // exist.
            IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            using (IsolatedStorageFileStream fileStream = isolatedStorageFile.OpenFile(bookfilename, FileMode.Open))
            {
                if (fileStream.Length > 10 * (1024 * 1024))   //不能超过10M
                {
                    fileStream.Dispose();
                    return false;
                }
                else
                {
                    fileStream.Dispose();
                    return true;
                }
            }

        }

        /// <summary>
        /// Loads the book, converting it to UTF-16 on first open, then finds chapters, reads the
        /// first window at the saved offset and sets page and font metrics. The two early returns,
        /// for an oversized file or a failed conversion, leave no window or metrics set.
        /// </summary>
        public TxtPageProvider(BookInfo bookinfo, Theme theme)
        {
            this.bookinfo = bookinfo;
            this.theme = theme;
            IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            using (IsolatedStorageFileStream fileStream = isolatedStorageFile.OpenFile(bookinfo.FileName, FileMode.Open))
            {
                // The encoding is detected from the open stream before the bytes are read.
                this.encod = Encod.GetEncoding(fileStream);   //txt文本文本编码

                // Same 10,485,760-byte limit as Read. A larger file shows a message, TiaoZhuan is
                // called with the main page address, and construction stops.
                if (fileStream.Length > (10 * 1024 * 1024))   //文件也不能超过10M
                {
                    System.Windows.MessageBox.Show("文件过大，无法打开！");
                    CurrentBookInfo.TiaoZhuan("/MainPage.xaml?FromPage=BookReader");
                    return;
                }

                // A positive StreamLength was stored by an earlier conversion and gives the number
                // of bytes to read; on first open the whole file length is used.
                if (this.bookinfo.StreamLength > 0)
                    this.bytes = new byte[this.bookinfo.StreamLength];
                else
                    this.bytes = new byte[fileStream.Length];       //Stream类型，从Stream类中读取字符比较快。转化成字符集合来处理速度比较慢。 
                fileStream.Read(this.bytes, 0, this.bytes.Length);   //读取stream里面的内在,0是0位置开始读取，bytes为字符集合的大小
                // A three-byte file that starts FF FE and whose third byte is not FF is reduced to
                // a one-byte buffer.
                if (this.bytes.Length == 3)
                {
                    if (this.bytes[0] == 0xff && this.bytes[1] == 0xfe && this.bytes[2] != 0xff) //unicode文件无bom
                    {

                        this.bytes = new byte[1];
                    }
                }
                // An empty file also gets a one-byte buffer. If bytes stays one byte long,
                // TotalCharacterCount is 1 / 2 = 0, and GetPage and GetPrevPage return null.
                if(bytes.Length==0)
                    bytes = new byte[1];
            }
            // Only text not already in UTF-16 little-endian is converted. Afterwards encod is set
            // to Unicode, which every offset × 2 calculation relies on.
            if (encod != System.Text.Encoding.Unicode)
            {
                // When the detected encoding has the same WebName as GB2312Encoding, an instance
                // of that class does the decoding instead.
                if (encod.WebName == new GB2312.GB2312Encoding().WebName)   //转换类
                    encod = new GB2312.GB2312Encoding();                    //转化成其他编码类型的读取

                try
                {
                    //将读取的txt文本转化成其原本编码
                    string s = encod.GetString(bytes, 0, bytes.Length);
                    //为了统计文章的字数。将读出的txt文本转换成Unicode 
                    // The text starts with the FF FE mark that the file keeps, as later opens read
                    // it, so offsets stay the same from the first open on.
                    bytes = System.Text.Encoding.Unicode.GetBytes(s.StartsWith("\uFEFF", StringComparison.Ordinal) ? s : "\uFEFF" + s);    //转成Unicode编码
                    //记录文章字数
                    this.bookinfo.StreamLength = bytes.Length;
                    // Create truncates, so no old bytes remain after the converted text.
                    using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(bookinfo.FileName, FileMode.Create, isolatedStorageFile))   //覆盖原txt文本
                    {
                        // The encoded text begins with U+FEFF, which little-endian Unicode writes
                        // as FF FE, so the raw bytes are written when there are more than 3.
                        // Otherwise a StreamWriter with Encoding.Unicode writes s.
                        if (bytes.Length > 3 && bytes[0] == 0xff && bytes[1] == 0xfe) //unicode文件无bom
                        {
                            isoStream.Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            using (StreamWriter sw = new StreamWriter(isoStream, System.Text.Encoding.Unicode))
                            {
                                sw.Write(s);
                            }//写完释放资源，其对应的内存将自动释放
                        }
                    }
                    // Requests a collection once the converted bytes are written.
                    GC.Collect();
                    s = null;
                    encod = System.Text.Encoding.Unicode;
                }
                catch (Exception)
                {
                    GC.Collect();
                    // A failure while decoding or rewriting ends here: a toast is shown, TiaoZhuan
                    // is called with the main page address, and the constructor returns before
                    // chapters and metrics are set.
                    CommonHelper.Toast("打开失败", 1000);
                    CurrentBookInfo.TiaoZhuan("/MainPage.xaml?FromPage=BookReader");
                    return;
                }
            }

            // Chapters are found only when none were saved. The result is saved, so later opens
            // skip the scan.
            if (this.bookinfo.Chapters == null || this.bookinfo.Chapters.Count <= 0)   //当没有章节或者章节数量小于0，进行统计章节
            {
                // The true argument selects the scan over bytes, which holds UTF-16 text at this
                // point.
                this.GetChapters(true);

                if (this.bookinfo.Chapters == null || this.bookinfo.Chapters.Count == 0)        //一个章节都没有
                {
                    // With no headings found, one chapter at offset 0, titled with the file name
                    // plus (全文), covers the whole book, so the chapter list is not empty
                    // afterwards.
                    ChapterInfo chapterInfo = new ChapterInfo();            //新建章节类，用于整本书显示
                    chapterInfo.CharacterIndex = 0;
                    chapterInfo.Title = this.bookinfo.FileName + "(全文)";  //标题
                    chapterInfo.ChapterIndex = 0;
                    chapterInfo.I = 0;
                    chapterInfo.IsCurrentChapter = chapterInfo.IsFirstChapter = chapterInfo.IsLastChapter = true;     //是否是当前章节
                    this.bookinfo.Chapters.Add(chapterInfo);                                            //添加到章节
                }
                this.bio.SaveSetting(this.bookinfo);                                                    //保存更新书本相关内容
            }

            // One character per two bytes. When bytes begins with FF FE, that mark counts as
            // character 0.
            bookinfo.TotalCharacterCount = bytes.Length / 2;
            // Forward and backward layout both start from the saved reading position, and ReadTxt
            // loads the window there.
            this.currentPrevIndex = currentNextIndex = bookinfo.CurrentCharacterOffset;
            ReadTxt();
            // 阅读页面尺寸: Width="480" Height="710"  

            bookinfo.PaginationPageSize = new Size(480, 710);
            // PaginationPageSize is set just before, so this call stores pageSize and reports no
            // change.
            SetPageSize(bookinfo.PaginationPageSize);
            // 分页显示的字体  
            SetFont(new FontFamily(bookinfo.PaginationFontFamily), CurrentBookInfo.FontSize);
            // Must come after SetPageSize and SetFont, which supply the page size and font size it
            // reads.
            LoadFont();

        }//设置分页

        /// <summary>
        /// 用于加载字体
        /// </summary>
        public void LoadFont()
        {
            // One space's measured width and height, multiplied by fontSize, are the unit for line
            // metrics. Example with fontSize 20 and a space of 0.3 × 1.2: lineHeight = ceil(20 ×
            // 1.2 × 1.5) = 36, pageWidth = 480 - 56 = 424, lineSize = floor(424 / 20.3) = 20,
            // lineCount = floor(710 / 36) = 19. This local spaceSize is separate from the field of
            // that name, which GetPrevPage reads.
            Size spaceSize = fontMetrics.MeasureText(" ");
            fontHeight = spaceSize.Height;
            lineHeight = (int)Math.Ceiling((fontSize * spaceSize.Height * 1.5));    //设置行高，应该设置行距，用一个字高的高度来设置行高
            spaceWidth = (int)Math.Ceiling((fontSize * spaceSize.Width));           //空白格
            pageWidth = pageSize.Width - 56;                                        //页面宽度
            // lineSize is only a starting estimate: GetPage and GetWordInfos widen each line by
            // measuring it until it fills pageWidth.
            lineSize = Convert.ToInt32(Math.Floor((pageWidth / (fontSize + spaceSize.Width))));     //一行数量
            lineCount = Convert.ToInt32(Math.Floor(pageSize.Height / lineHeight));          //行数量
        }
        /// <summary>
        /// 获取章节
        /// </summary>
        public void GetChapters()
        {
            // Scans the stream field for headings made of 第, one of the chapzi characters, and a
            // line break, comparing byte windows in the current encoding. Unlike
            // GetChapters(true), CharacterIndex here holds the byte position of 第.
            byte[] buff = new byte[stream.Length];
            stream.Read(buff, 0, buff.Length);

            // Each heading character is compared as its encoded bytes, so the scan follows
            // whatever encoding encod holds.
            byte[] chapterMarkBytes = encod.GetBytes("第");             //因为数组存储中文编码无法使用索引，因此将整个数组转化成byte类型
            byte[] end = encod.GetBytes("\r\n");

            List<byte[]> chapzi = new List<byte[]>();       //章节字符串集合
            chapzi.Add(encod.GetBytes("章"));
            chapzi.Add(encod.GetBytes("集"));
            chapzi.Add(encod.GetBytes("季"));
            chapzi.Add(encod.GetBytes("卷"));
            chapzi.Add(encod.GetBytes("回"));
            chapzi.Add(encod.GetBytes("话"));
            chapzi.Add(encod.GetBytes("部"));
            chapzi.Add(encod.GetBytes("节"));
            int index = 0;                  //当前章节
            for (int i = 0; i < buff.Length; i++)
            {
                byte a = buff[i];   //每循环一次，数组读取一个字符
                int headingStart = 0, headingEnd = 0; //代表开始和结束位置，章节开始位置，结束位置
                //当数组第i位字符等于“第”，判断以下几位字符是否依次等于章节字符集合当中的任意一个字符。
                if (a == chapterMarkBytes[0])
                {
                    headingStart = i;
                    bool matched = true;
                    for (int j = 1; j < chapterMarkBytes.Length; j++)     //当找到“第”时，判断剩余的几个位置是否符合章节说明
                    {
                        i++;
                        if (chapterMarkBytes[j] != buff[i])
                        {
                            matched = false;
                            break;
                        }
                    }
                    if (matched)
                    {
                        //当判断对应为章节字符时，章节特点，章节一般小于40字符，大于6个字符，章节2端一般为换行 
                        foreach (byte[] typeBytes in chapzi)
                        {
                            // The chapzi character must lie within the 24 bytes after 第.
                            byte[] window = new byte[24];
                            Buffer.BlockCopy(buff, i + 1, window, 0, 24);
                            int matchEnd = 0;
                            if (Contains(window, typeBytes, out matchEnd))
                            {
                                int endindex = matchEnd + i;//截止读取的数组的“章”字位置
                                window.Initialize();
                                window = new byte[18];
                                // The 18 bytes before 第 must contain a line break, so a heading
                                // starts a line. Near the buffer start the check is skipped.
                                int windowStart = i - 18;//上一章节的结尾位置
                                if (windowStart >= 0)
                                {
                                    Buffer.BlockCopy(buff, windowStart, window, 0, 18);
                                    if (!Contains(window, end))//判断上个章节后面的“\r\n”
                                    {
                                        continue;
                                    }
                                }
                                window.Initialize();
                                window = new byte[48]; //“章”字后面48个编码字符编码，不足48补零                           
                                // A line break within 48 bytes after the chapzi character ends the
                                // heading; the title runs from 第 up to, but not including, that
                                // break.
                                Buffer.BlockCopy(buff, endindex + 1, window, 0, 48);
                                if (Contains(window, end, out matchEnd))
                                {
                                    headingEnd = endindex + matchEnd;//章节结束位置
                                    if (headingEnd > endindex)
                                    {
                                        ChapterInfo ci = new ChapterInfo();                     //章节类
                                        ci.CharacterIndex = headingStart;                                 //章节开始数组位置
                                        ci.Title = encod.GetString(buff, headingStart, headingEnd - headingStart + 1 - end.Length); //章节名字
                                        ci.ChapterIndex = index;
                                        ci.I = index;
                                        index++;
                                        bookinfo.Chapters.Add(ci);
                                        // After a heading, 400 more bytes are skipped before
                                        // searching again, and the break leaves the chapzi loop.
                                        i += 400;   //章节长度等于400
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With isCode false it runs the stream scan. With true it scans bytes as UTF-16 and stores
        /// character offsets.
        /// </summary>
        public void GetChapters(bool isCode)
        {
            if (!isCode)
            {
                this.GetChapters();
            }
            else
            {
                byte[] chapterMarkBytes = encod.GetBytes("第");
                byte[] end = encod.GetBytes("\r\n");

                List<byte[]> chapzi = new List<byte[]>();
                chapzi.Add(encod.GetBytes("章"));
                chapzi.Add(encod.GetBytes("集"));
                chapzi.Add(encod.GetBytes("季"));
                chapzi.Add(encod.GetBytes("卷"));
                chapzi.Add(encod.GetBytes("回"));
                chapzi.Add(encod.GetBytes("话"));
                chapzi.Add(encod.GetBytes("部"));
                chapzi.Add(encod.GetBytes("节"));

                int index = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte a = bytes[i];
                    int markLastByte = 0, headingEnd = 0;
                    // A match on the first byte of 第 is followed by comparing its remaining bytes.
                    // i advances through them, so on success it rests on the mark's last byte.
                    if (a == chapterMarkBytes[0])
                    {
                        bool matched = true;
                        for (int j = 1; j < chapterMarkBytes.Length; j++)
                        {
                            i++;
                            if (chapterMarkBytes[j] != bytes[i])
                            {
                                matched = false;
                                break;
                            }
                        }
                        if (matched)       //判断上一个字是否是“第”字，是的话，进行下一步
                        {
                            // markLastByte points at the second byte of "第". markLastByte - 1 is
                            // the byte where the heading starts.
                            markLastByte = i;     //章节起始位置
                            //章节特点，章节一般小于40字符，大于6个字符，章节2端一般为换行 
                            foreach (byte[] typeBytes in chapzi)
                            {
                                // The chapzi character must appear within the 16 bytes, or 8
                                // characters, after 第. With fewer than 16 bytes left the whole
                                // scan returns, so no heading is taken from the last bytes of the
                                // book.
                                byte[] window = new byte[16];//数组取16

                                if (bytes.Length - i - 1 < 16)
                                {
                                    return;
                                }

                                Buffer.BlockCopy(bytes, i + 1, window, 0, 16);
                                int matchEnd = 0;
                                if (Contains(window, typeBytes, out matchEnd))
                                {
                                    // matchEnd is the window position just past the match, so
                                    // endindex is the absolute index of the chapzi character's
                                    // last byte. Example: for 第一章\r\n with 第 at character 10, i is
                                    // 21, 章 matches at window bytes 2–3, matchEnd is 4 and
                                    // endindex is 25.
                                    int endindex = matchEnd + i;//截止读取的数组的“回”
                                    window.Initialize();
                                    window = new byte[16];
                                    // The 16 bytes before 第 must hold \r\n, so a heading starts a
                                    // line; otherwise the next chapzi character is tried. The
                                    // check is skipped when 第 lies within the first 16 bytes.
                                    int windowStart = i - 16;//上一章节的结尾位置
                                    if (windowStart >= 0)
                                    {
                                        Buffer.BlockCopy(bytes, windowStart, window, 0, 16);
                                        if (!Contains(window, end))//判断上个章节后面的“\r\n”
                                        {
                                            continue;
                                        }
                                    }
                                    window.Initialize();
                                    window = new byte[30]; //“章”字后面30个编码字符编码
                                    // A line break must follow within 30 bytes, or 15 characters,
                                    // after the chapzi character; fewer remaining bytes end the
                                    // whole scan.
                                    if (bytes.Length - endindex - 1 < 30)
                                    {
                                        return;
                                    }

                                    Buffer.BlockCopy(bytes, endindex + 1, window, 0, 30);
                                    if (Contains(window, end, out matchEnd))
                                    {
                                        // headingEnd is the last byte of \r\n. In the example the
                                        // break sits at window bytes 0–3, matchEnd is 4 and
                                        // headingEnd is 25 + 4 = 29.
                                        headingEnd = endindex + matchEnd;//章节结束位置

                                        if (headingEnd > endindex)
                                        {
                                            ChapterInfo ci = new ChapterInfo();
                                            // The character offset of 第: (21 - 1) / 2 = 10 in the
                                            // example.
                                            ci.CharacterIndex = (markLastByte - 1) / 2;
                                            // The byte count headingEnd - markLastByte - 2 covers
                                            // 第 through the byte before \r\n: 29 - 21 - 2 = 6
                                            // bytes, the three characters 第一章.
                                            ci.Title = encod.GetString(bytes, markLastByte - 1, headingEnd - markLastByte - 2);
                                            ci.ChapterIndex = index;
                                            ci.I = index;
                                            index++;


                                            bookinfo.Chapters.Add(ci);
                                            // Skips 400 more bytes, or 200 characters, before
                                            // looking for the next heading.
                                            i += 400;   //添加完章节后寻找下一章
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        //判断source字符集合当中有没有数组target，有的话，将匹配的target数组返回。没有的话返回false
        public bool Contains(byte[] source, byte[] target, out int index)
        {
            // On a match, index is the position in source just past the last matched byte.
            // Example: source {A, B, C} and target {B, C} match at 1, i advances to 2 and index is
            // 3. A partial match that runs past the end of source returns false at once. After a
            // mismatch the scan resumes at the byte that failed to match.
            index = 0;//当前位置
            bool flag = true;//当前判断的结果

            for (int i = 0; i < source.Length; i++)//循环当前字符集
            {
                if (source[i] == target[0])//i代表起始位置
                {
                    for (int j = 1; j < target.Length; j++)
                    {
                        if (i < source.Length - 1)
                        {
                            if (target[j] != source[i + 1])
                            {
                                flag = false;
                                break;
                            }
                            i++;
                            flag = true;
                        }
                        else
                        {
                            return false;//在该循环无完整的匹配，证明匹配失败
                        }
                    }
                    if (flag)//target字符全部匹配上，或者target字符集为空时，股执行
                    {
                        index = i + 1;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as the other overload, for callers that need only whether target occurs.
        /// </summary>
        public bool Contains(byte[] source, byte[] target)
        {
            bool flag = true;
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] == target[0])
                {
                    for (int j = 1; j < target.Length; j++)
                    {
                        if (i < source.Length - 1)
                        {
                            if (target[j] != source[i + 1])
                            {
                                flag = false;
                                break;
                            }
                            i++;
                            flag = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (flag)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void ReadTxt()
        {
            // The window is 5120 bytes, 2560 characters, starting at byte currentNextIndex × 2.
            // Example: with 6000 bytes and currentNextIndex 1000, 2000 + 5120 > 6000, so 4000
            // bytes are read and isLastTxt is set.
            int i = 5120;

            if (this.currentNextIndex * 2 + i > this.bytes.Length)
            {
                i = this.bytes.Length - this.currentNextIndex * 2;
                isLastTxt = true;
            }
            else
            {
                isLastTxt = false;
            }

            this.CurrentTxt = ((encod.GetString(this.bytes, this.currentNextIndex * 2, i)));//从书籍bytes数组中开始读取5120个字节
            // Records where the window starts, which GetPage uses to turn window positions back
            // into book offsets.
            this.CurrentTxtIndex = currentNextIndex;                                        //开始字符
        }

        public bool SetPageSize(Size size)
        {
            // Stores the size and reports whether it differed from the one saved in bookinfo,
            // updating bookinfo when it did. Layout only changes once LoadFont runs afterwards.
            var changed = false;

            pageSize = size;
            if (bookinfo.PaginationPageSize != pageSize)
            {
                bookinfo.PaginationPageSize = pageSize;
                changed = true;
            }

            return changed;
        }

        public bool SetFont(FontFamily fontFamily, double fontSize)
        {
            // A new FontMetrics is made only when the family differs. fontSize is always stored,
            // and the result is true when bookinfo held a different family or size. LoadFont must
            // run afterwards for the new size to affect layout.
            if (fontFamily != fontMetrics.Font.FontFamily)
            {
                fontMetrics = new FontMetrics(new Font(fontFamily.Source));
            }
            var changed = false;
            this.fontSize = fontSize;
            if (bookinfo != null && (bookinfo.PaginationFontFamily != fontFamily.Source || bookinfo.PaginationFontSize != fontSize))
            {
                bookinfo.PaginationFontFamily = fontFamily.Source;
                bookinfo.PaginationFontSize = fontSize;
                changed = true;
            }

            return changed;
        }

        public bool SetFont(FontFamily fontFamily, double fontSize, Color fontColor)
        {
            // Stores the color only; BuildPageElement colours text from theme.Foreground.
            this.fontColor = fontColor;
            return this.SetFont(fontFamily, fontSize);
        }
        /// <summary>
        /// 获取下一页
        /// </summary>
        /// <returns></returns>
        public FrameworkElement GetPage()
        {
            // No characters, including the 0 from a one-byte buffer, means no page.
            if (bookinfo.TotalCharacterCount <= 0)                          //字数数量必须大于0
                return null;

            // Position of currentNextIndex inside the current window.
            int j = currentNextIndex - CurrentTxtIndex;  //当前文章阅读到的位置

            // A negative j means the target offset lies before the window, so the window is reread
            // from currentNextIndex.
            if (j < 0)      //重新读取整本书
            {
                ReadTxt();
                j = 0;
            }

            // On the last window, a position at or past its end means the whole book has been
            // shown.
            if (isLastTxt && j >= CurrentTxt.Length)    //如果j已经到了整本书的尽头，返回null
            {
                return null;
            }

            bool reachesEnd = false;
            int k;
            // Each pass builds one line. Empty paragraph lines undo their count, so a page holds
            // up to lineCount visible lines.
            for (k = 0; k < lineCount; k++)
            {
                #region line layout
                var lineTrimmed = false;      //没有找到换行符
                double lineWidth = 0;           //获取第一行的字符数量
                double previousWidth = 0;
                var breakLength = 0;
                string text = string.Empty;
                var startsParagraph = false;
                var space = 0;          //计算字符前空格检测
                // Every line starts from lineSize characters and is then cut at a break or widened
                // to fit.
                var lineLength = lineSize;



                //诸船判断对应行的字符是否是“\r\n类型的换行符，将j增加到下一页
                if (j + lineLength * 2 >= CurrentTxt.Length && !isLastTxt)
                {
                    // When fewer than two lines' worth of characters remain in a window that is
                    // not the last, a new window is read from the current position and j restarts
                    // at 0. currentNextIndex equals CurrentTxtIndex + j here, since both advance
                    // together.
                    currentNextIndex = j + CurrentTxtIndex;
                    ReadTxt();
                    j = 0;
                }
                //最后一行并且读取到总文章结尾
                if (j + lineLength >= CurrentTxt.Length && isLastTxt)
                {
                    // On the last window the line is cut to what is left. reachesEnd marks that
                    // this page reaches the end of the book.
                    lineLength = CurrentTxt.Length - j;
                    reachesEnd = true;
                }
                // Nothing is left to lay out at the end of the book.
                if (lineLength <= 0)
                {
                    break;
                }

                text = CurrentTxt.Substring(j, lineLength);     //从字符章节当中截取当前行的字符数量

                // A line that starts with a break begins a paragraph: the break is dropped and
                // CalSpace replaces leading blanks with the indent. breakLength and space record
                // how many source characters that removed.
                if (text.StartsWith("\r\n"))//\r\n为编辑文本后，自动换行符为\r\n（windowd自动属性）
                {
                    startsParagraph = true;
                    breakLength = 2;  //首行的判断
                    text = text.Substring(breakLength, text.Length - breakLength);
                    text = CalSpace(text, out space);   //判断空格数量
                }
                else if (text.StartsWith("\n"))         //在网页网站上通常使用\n来表示换行
                {
                    startsParagraph = true;
                    breakLength = 1;
                    text = text.Substring(breakLength, text.Length - breakLength);
                    text = CalSpace(text, out space);
                }
                // A break inside the line cuts it there. The break is not consumed, so the next
                // line starts with it and becomes a new paragraph.
                if (text.Contains("\r\n") && !text.StartsWith("\r\n"))
                {
                    text = text.Substring(0, text.IndexOf("\r\n"));

                }
                else if (text.Contains("\n"))
                {
                    text = text.Substring(0, text.IndexOf("\n"));
                }
                else if (text.EndsWith("\r"))
                {
                    text = text.Substring(0, text.IndexOf("\r"));
                }
                else
                {
                    //计算第一行字符长度，大小
                    var size = fontMetrics.MeasureText(text);
                    // Measured width times fontSize gives pixels.
                    lineWidth = (int)Math.Ceiling((fontSize * size.Width));
                    //当每一行小于默认页面宽度时，从第一行地址开始分配以为
                    while (lineWidth < pageWidth)
                    {
                        // The line grows one character at a time, resliced from j so the paragraph
                        // prefix is stripped again each pass, until it is at least pageWidth wide
                        // or a break ends it.
                        previousWidth = lineWidth;        //previousWidth保存当前字段，下次循环时检测行添加字符长度如果刚刚超过界限的话，就不分配新的字符了
                        lineLength++;
                        if (j + lineLength > CurrentTxt.Length)
                        {
                            break;
                        }
                        text = CurrentTxt.Substring(j, lineLength);     //返回阅读的位置已经章节大小限制
                        if (text.EndsWith("\r"))        //“\r”是回车键字符类型号类型代，返回“\r”的角标并去掉他，重新阅读下一行
                        {
                            text = text.Substring(0, text.LastIndexOf("\r"));
                            if (startsParagraph)
                            {
                                text = text.Substring(breakLength, text.Length - breakLength);
                                text = CalSpace(text, out space);
                            }
                            break;
                        }
                        if (text.EndsWith("\n"))                //“\n”是对网页断行的切割
                        {
                            text = text.Substring(0, text.LastIndexOf("\n"));
                            if (startsParagraph)
                            {
                                text = text.Substring(breakLength, text.Length - breakLength);
                                text = CalSpace(text, out space);
                            }
                            break;
                        }
                        //当\r或者\n都没有则去掉空两个格，没有则返回
                        if (startsParagraph)
                        {
                            text = text.Substring(breakLength, text.Length - breakLength);
                            text = CalSpace(text, out space);
                        }
                        size = fontMetrics.MeasureText(text);
                        lineWidth = (int)Math.Ceiling((fontSize * size.Width));
                    }
                    // A line more than 5 pixels wider than pageWidth loses its last character,
                    // keeping it inside TextBlocks that are pageWidth + 5 wide.
                    if (lineWidth > pageWidth + 5)
                    {
                        text = text.Substring(0, text.Length - 1);
                        lineTrimmed = true;
                    }
                }
                // CharacterIndex is the book offset of the line's first source character, counting
                // any leading break.
                WordInfo wordInfo = new WordInfo
                {
                    LocationLeft = 15,
                    CharacterIndex = CurrentTxtIndex + j,
                    CharacterCount = (text.Length),
                    Text = text
                };
                #endregion
                //每一页加载之前的页面信息
                if (k == 0)
                {
                    // The first line sets the page start and the progress label. ProgressText is
                    // taken from the trimmed first line, or is built from this page's Progress
                    // value when that line is blank.
                    pageinfo.StartIndex = currentNextIndex;
                    // StartIndex × 100 / TotalCharacterCount, rounded to two places: 1234 of 50000
                    // gives 2.468, shown as 2.47%.
                    pageinfo.Progress = string.Format("{0:F2}%", Math.Round((double)(pageinfo.StartIndex * 100) / (double)bookinfo.TotalCharacterCount, 2));
                    if (string.IsNullOrEmpty(text.Trim()))
                    {
                        pageinfo.ProgressText = "位置" + pageinfo.Progress;
                    }
                    else
                        pageinfo.ProgressText = text.Trim();


                    pageinfo.IsFirstPage = pageinfo.IsLastPage = false;

                    pageinfo.ChapterIndex = this.bookinfo.CurrentChapterIndex;
                    pageinfo.ChapterI = this.bookinfo.CurrentChapterIndex;

                    // An offset at or below 0 marks the first page.
                    if (pageinfo.StartIndex <= 0)
                    {
                        pageinfo.IsFirstPage = true;
                    }

                }

                // The 7-space indent added by CalSpace is not in the book, so it is subtracted.
                // The dropped line-break characters and removed blanks are added back. Example:
                // "\r\n  abc" has breakLength 2 and space 2, and becomes a 10-character line;
                // 10 - 7 + 2 + 2 = 7 source characters.
                if (startsParagraph)
                {
                    int i;
                    i = text.Length - 7 + breakLength + space;
                    currentNextIndex += i;
                    j += i;
                }
                else
                {
                    currentNextIndex += text.Length;
                    j += text.Length;
                }
                // A line that is only the indent comes from an empty paragraph, such as the second
                // break in \r\n\r\n. It advances 7 - 7 + 2 + 0 = 2 characters, is not added, and k
                // is decremented so it uses no line. When that happens at k 0, the next pass sets
                // the page start again past the blank line.
                if (text == paragraphIndent)
                {
                    k--;
                }
                else
                    wordInfos.Add(wordInfo);
            }

            // Integer division makes this true when at most 5 characters remain. The window is
            // reread there, and a lone trailing break is stepped over so the page counts as the
            // last.
            if ((bookinfo.TotalCharacterCount - currentNextIndex) / 2 <= 2)
            {
                ReadTxt();
                if (CurrentTxt == "\r" || CurrentTxt == "\n")
                {
                    reachesEnd = true;
                    currentNextIndex += 1;
                }
                if (CurrentTxt == "\r\n")
                {
                    reachesEnd = true;
                    currentNextIndex += 2;
                }
            }
            // The page is last when layout reached the book end or the offset equals the total.
            if (reachesEnd || currentNextIndex == bookinfo.TotalCharacterCount)
            {
                pageinfo.IsLastPage = true;
                pageinfo.Progress = "100%";
            }
            // EndIndex is the offset the next GetPage continues from.
            pageinfo.EndIndex = currentNextIndex;
            pageinfo.EndChapterIndex = bookinfo.CurrentChapterIndex;
            return this.BuildPageElement();

        }

        public FrameworkElement GetPage(int characterOffset)
        {
            // Layout starts at the given offset. An offset before the window causes a reread; one
            // beyond a non-final window triggers a refill on the first line.
            this.currentNextIndex = characterOffset;
            return this.GetPage();
        }

        public FrameworkElement GetPage(int characterOffset, int chapterIndex)
        {
            // chapterIndex is not read, so this behaves as GetPage(characterOffset).
            this.currentNextIndex = characterOffset;
            return this.GetPage();
        }
        /// <summary>
        /// 获取前一页
        /// </summary>
        /// <returns></returns>
        public FrameworkElement GetPrevPage()
        {
            // Builds the page that ends at currentPrevIndex. It moves neither currentNextIndex nor
            // currentPrevIndex, so callers pass the shown page's start through an overload to step
            // back again.
            if (bookinfo.TotalCharacterCount <= 0)
                return null;

            this.wordInfos = this.GetWordInfos();

            if (this.wordInfos == null || wordInfos.Count <= 0)
            {
                return null;
            }

            this.pageinfo = new PageInfo();

            this.pageinfo.EndIndex = this.currentPrevIndex;//结束位置
            this.pageinfo.EndChapterIndex = this.bookinfo.CurrentChapterIndex;//结束章节号

            // Only the last lineCount lines before currentPrevIndex are kept, so the page ends
            // exactly at that offset and begins where those lines start.
            while (wordInfos.Count > lineCount)      //每当提取的行数大于规定的最大行，移除wordInfos//储存图文信息数组
            {
                wordInfos.Remove(wordInfos[0]);
            }

            for (int i = 0; i < wordInfos.Count; i++)
            {
                // Each line's top is one row step below the previous one, starting one step down
                // for the first.
                wordInfos[i].LocationTop = Convert.ToInt32(fontSize + spaceSize.Height) * (i + 1);
            }

            this.pageinfo.StartIndex = wordInfos[0].CharacterIndex;//起始位置
            this.pageinfo.ChapterIndex = this.bookinfo.CurrentChapterIndex;
            this.pageinfo.ChapterI = this.bookinfo.CurrentChapterIndex;

            pageinfo.IsFirstPage = false;


            // A start at or below 0 is the first page and shows 0.00%; otherwise progress uses the
            // same formula as GetPage.
            if (pageinfo.StartIndex <= 0)   //读取位置在书页顶部
            {
                pageinfo.IsFirstPage = true;
                pageinfo.Progress = "0.00%";
            }
            else
                pageinfo.Progress = string.Format("{0:F2}%", Math.Round((double)(pageinfo.StartIndex * 100) / (double)bookinfo.TotalCharacterCount, 2));

            pageinfo.IsLastPage = false;

            //获取当前显示页的进度
            if (string.IsNullOrEmpty(wordInfos[0].Text.Trim()))
            {
                // ProgressText is the first line trimmed, or 位置 plus the percentage when that line
                // is blank.
                pageinfo.ProgressText = "位置" + pageinfo.Progress;
            }
            else
                pageinfo.ProgressText = wordInfos[0].Text.Trim();

            return this.BuildPageElement();

        }

        public FrameworkElement GetPrevPage(int characterOffset)
        {
            this.currentPrevIndex = characterOffset;
            return this.GetPrevPage();
        }

        public FrameworkElement GetPrevPage(int characterOffset, int chapterIndex)
        {
            // On a chapter change, CurrentChapterIndex is updated and ReadTxt reloads the window
            // at currentNextIndex. The backward layout reads bytes directly from characterOffset.
            if (bookinfo.CurrentChapterIndex != chapterIndex)
            {
                bookinfo.CurrentChapterIndex = chapterIndex;
                ReadTxt();
            }
            this.currentPrevIndex = characterOffset;
            return this.GetPrevPage();
        }
        /// <summary>
        /// 逆叙图片信息
        /// </summary>
        /// <returns></returns>
        public List<WordInfo> GetWordInfos()
        {
            // Offset 0 or below has nothing before it; the empty list makes GetPrevPage return
            // null.
            if (this.currentPrevIndex <= 0)//起始位置
            {
                return new List<WordInfo>();
            }
            bool fromBookStart = false;
            // Goes back lineSize × lineCount × 4 bytes, two pages of base-width lines. Example: 20
            // × 19 × 4 = 1520 bytes, or 760 characters. The amount is even, so startByte stays on
            // a character boundary.
            int startByte = this.currentPrevIndex * 2 - this.lineSize * this.lineCount * 4;
            if (startByte <= 0)
            {
                startByte = 0;
                fromBookStart = true;
            }
            // txt ends exactly at currentPrevIndex.
            string txt = (encod.GetString(this.bytes, startByte, this.currentPrevIndex * 2 - startByte));

            // Unless txt reaches the book start, everything before its first break is dropped, so
            // layout begins at a paragraph boundary; the kept break opens the first line.
            if (txt.Contains("\r\n") && !fromBookStart)
            {
                txt = txt.Substring(txt.IndexOf("\r\n"));

            }
            else if (txt.Contains("\n") && !fromBookStart)
            {
                txt = txt.Substring(txt.IndexOf("\n"));
            }



            int i = 0;
            List<WordInfo> list = new List<WordInfo>();

            int k = 0;
            while (i < txt.Length)
            {
                k++;
                bool lineTrimmed = false;
                double lineWidth = 0;   //获取第一行的字符数量
                int space = 0;
                var text = string.Empty;
                var reachedEnd = false;
                var lineLength = this.lineSize;
                // Near the end of txt the last line takes what remains and is not widened.
                if (txt.Length <= i + lineLength)
                {
                    lineLength = txt.Length - i;//截取从最后位置截取剩下的字符
                    reachedEnd = true;
                }
                text = txt.Substring(i, lineLength);//截取每行字符章节数量
                // A lone \r left at the end stops layout.
                if (text == "\r")
                {
                    break;
                }


                var startsParagraph = false;
                var breakLength = 0;
                if (text.StartsWith("\r\n"))
                {
                    startsParagraph = true;
                    breakLength = 2;//开始位置                    
                    text = text.Substring(breakLength, text.Length - breakLength);
                    text = CalSpace(text, out space);
                }
                else if (text.StartsWith("\n"))
                {
                    startsParagraph = true;
                    breakLength = 1;//开始位置                    
                    text = text.Substring(breakLength, text.Length - breakLength);
                    text = CalSpace(text, out space);
                }

                // A break inside the line cuts it there and is left to open the next line, as in
                // GetPage.
                if (text.Contains("\r\n"))
                {
                    text = text.Substring(0, text.IndexOf("\r\n"));

                }
                else if (text.Contains("\n"))
                {
                    text = text.Substring(0, text.IndexOf("\n"));
                }
                else if (text.EndsWith("\r"))
                {
                    text = text.Substring(0, text.IndexOf("\r"));
                }
                else
                {
                    //重复读取一行的长度，是指向一个pageWidth
                    if (!reachedEnd)
                    {
                        // Widens the line by measuring, as GetPage does, until it reaches
                        // pageWidth or meets a break.
                        var size = fontMetrics.MeasureText(text);
                        lineWidth = (int)Math.Ceiling((fontSize * size.Width));
                        var length = lineSize;
                        while (lineWidth < pageWidth)
                        {
                            int previousWidth = (int)lineWidth;
                            length++;
                            if (i + length > txt.Length)
                            {
                                reachedEnd = true;
                                break;
                            }
                            text = txt.Substring(i, length);
                            if (text.EndsWith("\r"))
                            {
                                text = text.Substring(0, text.LastIndexOf("\r"));
                                if (startsParagraph)
                                {
                                    text = text.Substring(breakLength, text.Length - breakLength);
                                    text = CalSpace(text, out space);
                                }
                                break;
                            }
                            if (text.EndsWith("\n"))
                            {
                                text = text.Substring(0, text.LastIndexOf("\n"));
                                if (startsParagraph)
                                {
                                    text = text.Substring(breakLength, text.Length - breakLength);
                                    text = CalSpace(text, out space);
                                }
                                break;
                            }
                            if (startsParagraph)
                            {
                                text = text.Substring(breakLength, text.Length - breakLength);
                                text = CalSpace(text, out space);
                            }
                            size = fontMetrics.MeasureText(text);
                            lineWidth = (int)Math.Ceiling((fontSize * size.Width));
                        }
                        if (lineWidth > pageWidth + 5)
                        {
                            text = text.Substring(0, text.Length - 1);
                            lineTrimmed = true;
                        }
                    }
                }
                // currentPrevIndex - txt.Length is the book offset of txt's first character, so
                // adding i gives the line's offset.
                WordInfo wordInfo = new WordInfo
                {
                    LocationLeft = 20,      //图文信息
                    CharacterIndex = currentPrevIndex - txt.Length + i,  //字符角标
                    CharacterCount = text.Length,                       //字符数
                    Text = text                                         //字符

                };
                // Advances i by the source characters consumed, with the same indent correction as
                // GetPage.
                if (startsParagraph)
                {
                    var i2 = text.Length - 7 + breakLength + space;
                    i += i2;
                }
                else
                {
                    i += text.Length;
                }
                // Indent-only lines from empty paragraphs are skipped and not returned.
                if (text == paragraphIndent)
                {
                    k--;
                }
                else
                    list.Add(wordInfo); //给图文信息添加数量
            }
            return list;
        }



        /// <summary>
        /// 计算空白格
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="spacing"></param>
        /// <returns></returns>
        public string CalSpace(string txt, out int spacing)
        {
            int i = 0;
            while (txt.StartsWith(" ") || (txt.StartsWith("　")) || txt.StartsWith("\uF8F5"))
            {
                txt = txt.Substring(1, txt.Length - 1);
                i++;
            }
            txt = paragraphIndent + txt;
            spacing = i;
            return txt;
        }


        /// <summary>
        /// 将每行字符数量，设置为一个元素，加到pageinfo容器当中
        /// </summary>
        /// <returns></returns>
        private FrameworkElement BuildPageElement()
        {
            // pageinfo travels with the panel in its Tag, so the caller reads page offsets and
            // progress from there.
            StackPanel stackpanel = new StackPanel();
            stackpanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            stackpanel.Width = pageSize.Width;              //页面宽度，行的字符大小
            stackpanel.Tag = pageinfo;                      //当前页阅读

            // Short pages are padded with single-space lines, so every page has at least lineCount
            // rows of equal height.
            while (wordInfos.Count < lineCount)
            {
                WordInfo emptyInfo = new WordInfo();
                emptyInfo.Text = " ";
                wordInfos.Add(emptyInfo);
            }

            foreach (WordInfo wordInfo in wordInfos)
            {
                TextBlock block = new TextBlock();                                          //安装每行设置一个TextBlock元素，然后添加到stacpanel容器当中
                block.FontFamily = fontMetrics.Font.FontFamily;
                block.FontSize = fontSize;
                block.Text = wordInfo.Text;
                block.Tag = wordInfo;
                // Width matches the 5-pixel tolerance that line fitting allows beyond pageWidth.
                block.Width = pageWidth + 5;
                block.TextAlignment = TextAlignment.Left;
                block.Height = lineHeight;
                block.Margin = new Thickness(0, 0, 0, 0);                                   //行距设置为0，默认是行高设置的1.5倍数
                block.Foreground = new SolidColorBrush(theme.Foreground);
                stackpanel.Children.Add(block);
            }
            // Clearing the list and starting a new PageInfo readies the provider for the next
            // page; the returned panel keeps the old PageInfo object.
            this.wordInfos.Clear();
            this.pageinfo = new PageInfo();
            return stackpanel;
        }

        private string AddSpace(string txt, int count)
        {
            // Inserts count spaces, walking back from the end. Example: "abcd" with count 2
            // becomes "abc d", then "ab c d", since each insert position is taken from the grown
            // length.
            if (count > FirstLineIndent)
            {
                return txt;
            }
            for (int j = 0; j < count; j++)
            {
                txt = txt.Insert(txt.Length - 2 * j - 1, " ");
            }
            return txt;
        }

        public void Close()
        {
            // An empty or missing buffer needs nothing; otherwise Initialize is called on it and a
            // collection is requested.
            if (this.bytes == null || this.bytes.Length == 0)
            {
            }
            else
            {
                bytes.Initialize();
                GC.Collect();   //用于释放内存，调用垃圾回收器
            }
        }

        //书笔签
        public bool SaveMark(PageInfo currentPageInfo)
        {
            //判断书签集合中书签地点的重复性
            foreach (Bookmark bookmark in bookinfo.Bookmarks)
            {
                // A bookmark is refused when another has the same label or the same start offset.
                if (bookmark.Label == currentPageInfo.ProgressText || bookmark.CharacterOffset == currentPageInfo.StartIndex)
                {
                    return false;
                }
            }
            //创建新的书签，添加信息
            Bookmark bookmark2 = new Bookmark();
            // A negative chapter index is raised to 0, which also changes the passed PageInfo,
            // before it indexes Chapters for the title.
            if (currentPageInfo.ChapterIndex < 0)
            {
                currentPageInfo.ChapterIndex = 0;
            }
            bookmark2.ChapterIndex = currentPageInfo.ChapterIndex;                          //章节索引
            bookmark2.ChapterTitle = bookinfo.Chapters[currentPageInfo.ChapterIndex].Title; //章节题目
            bookmark2.CharacterOffset = currentPageInfo.StartIndex;
            bookmark2.DateTime = DateTime.Now;
            bookmark2.Label = currentPageInfo.ProgressText;         //该章节相关说明
            bookmark2.Percentage = currentPageInfo.Progress;        //阅读进度
            //将书签添加到书本收集，然后保存
            bookinfo.Bookmarks.Add(bookmark2);
            // Saved at once, so the bookmark persists with the book settings.
            bio.SaveSetting(bookinfo);
            return true;
        }

        public void SetTheme(Theme theme)
        {
            this.theme = theme;
        }

        public FrameworkElement GetPrevPage(int characterOffset, int chapterIndex, bool isshangxia)
        {
            // Same chapter handling as GetPrevPage(int, int); the flag then selects the layout.
            if (bookinfo.CurrentChapterIndex != chapterIndex)
            {
                bookinfo.CurrentChapterIndex = chapterIndex;
                ReadTxt();
            }
            this.currentPrevIndex = characterOffset;
            return this.GetPrevPage(isshangxia);
        }

        public FrameworkElement GetPrevPage(bool isshangxia)
        {
            if (bookinfo.TotalCharacterCount <= 0)
                return null;
            // With the flag false this is GetPrevPage(). With it true the page is built the same
            // way, but it keeps every line from GetWordInfos rather than only the last lineCount,
            // and sets no LocationTop.
            if (!isshangxia)
            {
                return this.GetPrevPage();
            }

            this.wordInfos = this.GetWordInfos();
            if (this.wordInfos == null || wordInfos.Count <= 0)
            {
                return null;
            }
            this.pageinfo = new PageInfo();

            this.pageinfo.EndIndex = this.currentPrevIndex;
            this.pageinfo.EndChapterIndex = this.bookinfo.CurrentChapterIndex;

            this.pageinfo.StartIndex = wordInfos[0].CharacterIndex;
            this.pageinfo.ChapterIndex = this.bookinfo.CurrentChapterIndex;
            this.pageinfo.ChapterI = this.bookinfo.CurrentChapterIndex;

            pageinfo.IsFirstPage = false;
            //第一页
            if (pageinfo.StartIndex <= 0)
            {
                pageinfo.IsFirstPage = true;
                pageinfo.Progress = "0.00%";
            }
            else
                pageinfo.Progress = string.Format("{0:F2}%", Math.Round((double)(pageinfo.StartIndex * 100) / (double)bookinfo.TotalCharacterCount, 2));
            pageinfo.IsLastPage = false;
            if (string.IsNullOrEmpty(wordInfos[0].Text.Trim()))
            {
                pageinfo.ProgressText = "位置" + pageinfo.Progress;
            }
            else
                pageinfo.ProgressText = wordInfos[0].Text.Trim();

            return this.BuildPageElement();
        }

        /// <summary>
        /// 是否添加到书笔签
        /// </summary>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public bool HasMark(int startIndex)
        {
            foreach (Bookmark bookmark in bookinfo.Bookmarks)
            {
                if (bookmark.CharacterOffset == startIndex)
                {
                    return true;
                }
            }
            return false;
        }

        public bool CheckDownNext(int chapterIndex, AllDel animal)
        {
            // Always reports false.
            return false;
        }

        public bool CheckDownPrev(int chapterIndex, out int offset, AllDel animal)
        {
            // Always reports false, with offset 0.
            offset = 0;
            return false;
        }

        public int PageContainsCount()
        {
            // Base estimate of characters per page, e.g. 19 lines × 20 = 380; real lines can be
            // wider or shorter.
            return lineCount * lineSize;
        }

        /// <summary>
        /// 定位到章节数
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public int Cal(int offset)
        {
            // Offset 0 always maps to chapter 0.
            if (offset == 0)
            {
                return 0;
            }
            // Returns the last chapter whose CharacterIndex is at or below offset, with chapters
            // in the increasing order the scans add them. Example with starts 0, 500, 1200:
            // offsets 800 and 500 return 1, and anything past 1200 returns 2. An offset before the
            // first chapter's start returns -1.
            for (int i = 0; i < bookinfo.Chapters.Count; i++)
            {
                int v = bookinfo.Chapters[i].CharacterIndex;
                if (offset < v)
                {
                    return i - 1;
                }
            }
            return bookinfo.Chapters.Count - 1;
        }

        public bool IsJump
        {
            get { return this.isJump; }
            set { this.isJump = value; }
        }

        public void SetIsJump(bool b)
        {
            this.IsJump = b;
        }
    }

}
