/*
 * Queues books for download and streams each book's file over HTTP into isolated storage. A
 * download resumes from the stored file's length with a Range header, shows percentage progress on
 * the UI through the dispatcher, and records each finished book. BookDownLoad holds the static
 * queue and busy flag that every DownloadThread shares. DownloadThread.start dequeues a book,
 * opens or creates its file, requests the cover image and begins the response; the response
 * callback calls start again while books remain, so the queue drains book by book. StopDown clears
 * the book's DownloadState flag, which the read loop checks between chunks, then closes the file
 * and aborts the request. Alongside this are binding converters, a page-position record, home tile
 * image caching, and device and network queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galdalio.elleRia.EBK3;
using System.Net;
using System.Windows;
using System.Threading;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;

namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// Keeps a static map from an integer key to a thread that all callers share.
    /// </summary>
    public class Dbook
    {
        /// <summary>
        /// The myDownThread property reads and replaces this same dictionary, and AddTODic adds to
        /// whatever instance it currently holds.
        /// </summary>
        public static Dictionary<int, Thread> mydownThread;
        public static Dictionary<int, Thread> myDownThread
        {
            get { return mydownThread; }
            set { mydownThread = value; }
        }
        /// <summary>
        /// Adds the thread only when the key is absent, so a second call with the same key keeps
        /// the first thread and drops the new one. It returns the shared dictionary itself, so
        /// changes made through the result are seen by every caller.
        /// </summary>
        public static Dictionary<int, Thread> AddTODic(int key, Thread thread)
        {
            if (!mydownThread.ContainsKey(key))
            {
                mydownThread.Add(key, thread);
            }
            return mydownThread;
        }
    }
    /// <summary>
    /// One-way binding converter that puts a bundled default cover path in place of a missing
    /// value.
    /// </summary>
    public class ConvertTypeImageUrl : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only null or a value whose text is exactly empty falls back; a string of spaces
            // passes through unchanged, as does any other object.
            if (value == null || value.ToString() == "")
                return "/Images/typecover.jpg";
            else
                return value;
        }

        /// <summary>
        /// Returns null because the converter is only used from source to target.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion IValueConverter Members
    }
    /// <summary>
    /// Carries the text and option flags of a find request; the properties only store values and
    /// apply no checks or defaults beyond the field defaults of null and false.
    /// </summary>
    public class FindTextEventArgs : EventArgs
    {
        private string memberText;
        private bool memberMatchCase;
        private bool memberWholeWord;
        private bool memberGoUp;
        public string Text
        {
            get { return memberText; }
            set { memberText = value; }
        }
        public bool MatchCase
        {
            get { return memberMatchCase; }
            set { memberMatchCase = value; }
        }
        public bool WholeWord
        {
            get { return memberWholeWord; }
            set { memberWholeWord = value; }
        }
        public bool GoUp
        {
            get { return memberGoUp; }
            set { memberGoUp = value; }
        }
    }
    /// <summary>
    /// Same pattern as ConvertTypeImageUrl, but the fallback is a different bundled cover path.
    /// </summary>
    public class ConvertImageUrl : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value.ToString() == "")
            {
                return "/Images/dfcover.jpg";
            }
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion IValueConverter Members
    }
    /// <summary>
    /// Maps a boolean binding to Bold or Normal font weight and back.
    /// </summary>
    public class BooleanToFontWeightConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast requires a boxed bool, so a null or non-bool value throws
            // InvalidCastException or NullReferenceException.
            if ((bool)value == true)
            {
                return System.Windows.FontWeights.Bold;
            }
            else
            {
                return System.Windows.FontWeights.Normal;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Normal maps back to false; any other weight, for example SemiBold, maps to
            // true, so Bold round-trips but is not the only weight that gives true.
            if ((System.Windows.FontWeight)value == System.Windows.FontWeights.Normal)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
    /// <summary>
    /// Shared download state: the static queue and queueState are used by every DownloadThread
    /// instance, while the instance properties below only store the values they are given.
    /// </summary>
    public class BookDownLoad
    {
        /// <summary>
        /// Books wait here in request order; start removes them one per call.
        /// </summary>
        public static Queue<Book> queue = new Queue<Book>();
        /// <summary>
        /// True means no queued download is running. start sets it to false before dequeuing, and
        /// it is set back to true when the queue is found empty, in StopDown, or after a transfer
        /// ends with nothing left queued.
        /// </summary>
        public static bool queueState = true;
        public static Dictionary<int, DownloadThread> mydownThread = new Dictionary<int, DownloadThread>();
        private double _PerSecondStreamLegth;
        private double _TotalLeght;
        private double _currentLeght;
        private string _Loadspead;
        private double _myvalue;

        public double PerSecondStreamLegth
        {
            get
            { return _PerSecondStreamLegth; }
            set
            { _PerSecondStreamLegth = value; }
        }

        public double TotalLeght
        {
            get { return _TotalLeght; }
            set { _TotalLeght = value; }
        }


        public double currentLeght
        {
            get { return _currentLeght; }
            set { _currentLeght = value; }
        }
        public string Loadspead
        {
            get { return _Loadspead; }
            set { _Loadspead = value; }
        }
        public double myvalue
        {
            get { return _myvalue; }
            set { _myvalue = value; }
        }

        /// <summary>
        /// Same rule as Dbook.AddTODic: the first DownloadThread stored under a key stays, and the
        /// shared dictionary is returned.
        /// </summary>
        public static Dictionary<int, DownloadThread> AddTODic(int key, DownloadThread thread)
        {
            if (!mydownThread.ContainsKey(key))
            {
                mydownThread.Add(key, thread);
            }
            return mydownThread;
        }

    }
    /// <summary>
    /// Runs one transfer at a time per instance. The request and file stream live in fields, so
    /// start and DownFile overwrite them, the callback reads them, and StopDown closes whichever
    /// transfer set them last.
    /// </summary>
    public class DownloadThread
    {
        /// <summary>
        /// Used after a book finishes to record its file name and id.
        /// </summary>
        private BookInfoOpera bio = new BookInfoOpera();
        private HttpWebRequest Myrq;
        private IsolatedStorageFileStream fs;

        /// <summary>
        /// Downloads one book directly, outside the queue. It builds the URL from the book id,
        /// resumes from any stored bytes, and does not start the next queued book when it ends.
        /// Every exception it does not report is swallowed.
        /// </summary>
        public void DownFile(Book mBook)
        {
            try
            {
                //开启UI界面方法卡住线程
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Book state is always changed through the dispatcher, because the same setter
                    // is later called from the response callback, which runs on a different
                    // thread.
                    mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Started);
                });
                try
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Started);
                    });

                    string filename = mBook.BookFileName;
                    // Base URL is fixed; only the book id varies, and the price parameter is
                    // always zero.
                    string url = "http://download.example:15008/r/download?type=1&bid=";
                    url += mBook.BookId.ToString();
                    url += "&price=0";
                    //索引断点
                    long fileLength = 0;
                    //下载书的断点迁移
                    if (IsolatedStorageFile.GetUserStoreForApplication().FileExists(filename))
                    {
                        //写入且可读写文件流
                        fs = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(filename, FileMode.Open);
                        //当前文件长度，也就是表现实际下载多少了使用Seek方法跳过指定位置，到达上次检查点
                        fileLength = fs.Length;
                        // Seeking to the end makes later writes append after the bytes already
                        // stored. Example: with 40,000 bytes stored, the request below asks for
                        // "bytes=40000-".
                        fs.Seek(fileLength, SeekOrigin.Begin);
                    }
                    else
                    {
                        //写入且可读写文件流
                        fs = IsolatedStorageFile.GetUserStoreForApplication().CreateFile(filename);
                        //从0开始长度，上次应该没有数据

                        fileLength = 0;
                    }
                    try
                    {
                        Myrq = WebRequest.CreateHttp(url);
                        Myrq.Headers["User-Agent"] = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705)";

                        //设置下载范围
                        if (fileLength > 0)
                        {
                            //从指定的数据开始下载
                            Myrq.Headers["Range"] = "bytes=" + fileLength + "-";
                        }
                        string coverFileName = mBook.BookFileName.Replace(".ebk3", ".jpg");

                        // The callback runs after the response arrives and reads fs and Myrq from
                        // the fields at that moment, not from local copies.
                        Myrq.BeginGetResponse(new AsyncCallback((a) =>
                        {
                            Stream st = null;
                            try
                            {
                                //下载输出流
                                System.Net.WebResponse Res = Myrq.EndGetResponse(a);
                                //下载总文件大小
                                long totalBytes = Res.ContentLength + fs.Length;

                                //网络输入流
                                st = Res.GetResponseStream();
                                //总共已经下载的文件大小
                                long totalDownloadedByte = fs.Length;
                                //一次下载总的字节数
                                byte[] buffer = CreateReadBuffer(totalBytes);
                                //每次串流一次下载的字节数
                                int bytesRead = st.Read(buffer, 0, buffer.Length);
                                // Each pass writes one chunk, updates the count and reads the
                                // next. The loop ends when the stream returns 0 or when
                                // DownloadState is found false.
                                while (bytesRead > 0)
                                {
                                    //只要下载任务没有暂停
                                    if (mBook.DownloadState)
                                    {
                                        //计算已经下载了的字节数
                                        totalDownloadedByte = bytesRead + totalDownloadedByte;
                                        //把下载的字节数写入指定流
                                        fs.Write(buffer, 0, bytesRead);
                                        //先看是否下载完成,是就不设置下载进度，防止跟保存进度混淆
                                        if (((short)(totalDownloadedByte * 100 / totalBytes)) != 100)
                                        {
                                            // The lambda captures totalDownloadedByte itself, so
                                            // the percentage shown is whatever the loop has
                                            // reached when the dispatcher runs it.
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                            {
                                                //开启UI界面方法卡住线程
                                                mBook.setDlPercent((short)(totalDownloadedByte * 100 / totalBytes), Book.BookState.Started);
                                            });
                                        }

                                        //看是否下载状态了点了暂停
                                        if (mBook.DownloadState)
                                        {
                                            //从输入流再次读取
                                            bytesRead = st.Read(buffer, 0, buffer.Length);
                                        }
                                        else
                                        {
                                            // The flag was cleared while this chunk was being
                                            // written; the chunk is kept and the loop ends without
                                            // another read.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // The flag is set back to true so that a later resume
                                        // starts in the running state, while the UI shows the book
                                        // as paused.
                                        mBook.DownloadState = true;
                                        //下载暂停，按钮显示为开始
                                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                                        {
                                            mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);
                                        });
                                        break;
                                    }
                                }
                                //关闭连接
                                fs.Close();
                                st.Close();
                                // Integer division floors the percentage. 99,999 of 100,000 bytes
                                // gives 99, so only a file that reaches the full size counts as
                                // complete.
                                if ((short)(totalDownloadedByte * 100 / totalBytes) == 100)
                                {
                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        //开启UI界面方法卡住线程
                                        mBook.setDlPercent(100, Book.BookState.Started);
                                        BookList.AddNewTask(mBook, "remove rec", false);
                                    });
                                    // Runs on the callback thread right after the UI update is
                                    // posted, and only for a complete file.
                                    bio.CreateInfo(mBook.BookFileName, (int)mBook.BookId);
                                }
                                // Reset on every normal exit so the book's next download starts in
                                // the running state.
                                mBook.DownloadState = true;
                            }
                            catch (Exception)
                            {

                                // Any failure in the transfer leaves the partial file in place for
                                // a later Range resume, and the book is shown paused. The close is
                                // guarded because fs may already be closed or null after StopDown.
                                try
                                {
                                    mBook.DownloadState = true;
                                    if (fs != null)
                                        fs.Close();
                                    if (st != null)
                                        st.Close();
                                }
                                catch (Exception)
                                {

                                }
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);
                                });
                            }

                        }), null);
                    }
                    catch (Exception exception)
                    {
                        // Failures that happen before the request is sent are shown to the user.
                        // Failures inside the callback show the book paused.
                        MessageBox.Show("提示：" + exception.Message);
                    }

                }
                catch (Exception)
                {
                    // A failure while opening the file only resets the flag; no message is shown
                    // and no state is posted.
                    mBook.DownloadState = true;
                }
            }
            catch (Exception)
            {

            }
        }

        public void StopDown(Book mBook)
        {
            // Any exception during stopping is swallowed, so the steps after a failing one are
            // skipped.
            try
            {
                // Setting the flag first makes the read loop stop at its next chunk. Closing the
                // file and then aborting the request end a read that is still waiting; the file
                // goes first, as the abort can run the callback at once, which starts the next
                // queued book in these same fields.
                mBook.DownloadState = false;
                // With nothing left queued, the queue is marked idle even though the book being
                // stopped may still be finishing its callback.
                if (BookDownLoad.queue.Count <= 0)
                {
                    BookDownLoad.queueState = true;
                }
                if (fs != null)
                {
                    fs.Close();
                    // Clearing the field stops this close from running twice. A callback still
                    // running then fails on fs, and its catch skips the close because fs is null.
                    fs = null;
                }
                if (Myrq != null)
                {
                    Myrq.Abort();                  
                }
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);
                });
                // Pending WebClient reads attached to the book, including the cover request set in
                // start, are cancelled too.
                if (null != mBook.WebClient)
                {                  
                    mBook.WebClient.CancelAsync();
                }
                if (null != mBook.WebClientCover)
                {                
                    mBook.WebClientCover.CancelAsync();
                }
            }
            catch (Exception)
            {

            }

        }
        //开始下载
        public void start()
        {
            // Exceptions escaping the inner handling are swallowed, so the queue may stop
            // advancing with queueState still false.
            try
            {
                Book mBook;
                // Marked busy before the queue is checked, so the empty branch below must set it
                // back to true.
                BookDownLoad.queueState = false;
                if (BookDownLoad.queue.Count > 0)
                {
                    mBook = BookDownLoad.queue.Dequeue();
                    // A book whose bMenuPause is Visible is dequeued and dropped, and start
                    // recurses to the next one. Each consecutive skipped book adds one level of
                    // recursion.
                    if (Visibility.Visible == mBook.bMenuPause)
                    {
                        start();
                        return;
                    }
                }
                else
                {
                    // Empty queue: nothing to do, and the queue is idle again.
                    BookDownLoad.queueState = true;
                    return;
                }
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Started);
                });

                try
                {

                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Started);
                    });
                    //基础url

                    string filename = mBook.BookFileName;
                    // Unlike DownFile, the download URL comes from the book itself.
                    string url = mBook.bookDownload;


                    //索引断点
                    long fileLength = 0;
                    //下载书的断点迁移
                    if (IsolatedStorageFile.GetUserStoreForApplication().FileExists(filename))
                    {
                        //写入且可读写文件流
                        fs = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(filename, FileMode.Open);
                        //当前文件长度，也就是表现实际下载多少了使用Seek方法跳过指定位置，到达上次检查点
                        fileLength = fs.Length;
                        fs.Seek(fileLength, SeekOrigin.Begin);
                    }
                    else
                    {
                        //写入且可读写文件流
                        fs = IsolatedStorageFile.GetUserStoreForApplication().CreateFile(filename);
                        //从0开始长度，上次应该没有数据
                        fileLength = 0;
                    }
                    //创建http来获取网络文件
                    try
                    {
                        Myrq = WebRequest.CreateHttp(url);
                        Myrq.Headers["User-Agent"] = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705)";

                        //设置下载范围
                        if (fileLength > 0)
                        {
                            //从指定的数据开始下载
                            Myrq.Headers["Range"] = "bytes=" + fileLength + "-";
                        }
                        string coverFileName = mBook.BookFileName.Replace(".ebk3", ".jpg");
                        // The cover is requested only when no cover file is stored. Otherwise the
                        // stored one is loaded at once, before the book download begins.
                        using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            //下载图片
                            if (!isf.FileExists(coverFileName))
                            {
                                WebClient webClientCover = new WebClient();
                                // Stored on the book so that webClient_CoverDownloadCompleted can
                                // find the book by its sender, and so that StopDown can cancel it.
                                mBook.WebClientCover = webClientCover;
                                string coverurl = null;
                                // Cover URL is the fixed base plus the book id and ".jpg".
                                coverurl = "http://covers.example:15000/i/b/jpg/135180/";
                                coverurl += mBook.BookId.ToString();
                                coverurl += ".jpg";
                                webClientCover.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_CoverDownloadCompleted);
                                webClientCover.OpenReadAsync(new Uri(coverurl));
                            }
                            else
                            {
                                mBook.LoadCover();
                            }
                        }
                        // Same resume and progress logic as DownFile, but when it ends this
                        // callback also moves the queue on.
                        Myrq.BeginGetResponse(new AsyncCallback((a) =>
                        {
                            Stream st = null;
                            try
                            {
                                //下载输出流
                                System.Net.WebResponse Res = Myrq.EndGetResponse(a);
                                //下载总文件大小
                                long totalBytes = Res.ContentLength + fs.Length;

                                //网络输入流
                                st = Res.GetResponseStream();
                                //总共已经下载的文件大小
                                long totalDownloadedByte = fs.Length;
                                //一次下载总的字节数
                                byte[] buffer = CreateReadBuffer(totalBytes);
                                //每次串流一次下载的字节数
                                int bytesRead = st.Read(buffer, 0, buffer.Length);

                                while (bytesRead > 0)
                                {
                                    //只要下载任务没有暂停
                                    if (mBook.DownloadState)
                                    {
                                        //计算已经下载了的字节数
                                        totalDownloadedByte = bytesRead + totalDownloadedByte;
                                        //把下载的字节数写入指定流
                                        fs.Write(buffer, 0, bytesRead);
                                        //先看是否下载完成,是就不设置下载进度，防止跟保存进度混淆
                                        if (((short)(totalDownloadedByte * 100 / totalBytes)) != 100)
                                        {
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                            {
                                                //开启UI界面方法卡住线程
                                                mBook.setDlPercent((short)(totalDownloadedByte * 100 / totalBytes), Book.BookState.Started);
                                            });
                                        }

                                        //看是否下载状态了点了暂停
                                        if (mBook.DownloadState)
                                        {
                                            //从输入流再次读取
                                            bytesRead = st.Read(buffer, 0, buffer.Length);
                                        }
                                    }
                                    else
                                    {
                                        // On pause the flag is reset and the loop ends. The Paused
                                        // state is posted after the loop, on the same path as
                                        // every other exit.
                                        mBook.DownloadState = true;
                                        break;
                                    }
                                }
                                //关闭连接
                                fs.Close();
                                st.Close();
                                // With nothing queued the busy flag is cleared before completion
                                // is handled, so a caller checking it may start a new download
                                // while this book is still being recorded.
                                if (!(BookDownLoad.queue.Count > 0)) BookDownLoad.queueState = true;
                                // Same floor rule as in DownFile: only a file that reaches the
                                // full size counts as complete.
                                if ((short)(totalDownloadedByte * 100 / totalBytes) == 100)
                                {
                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        //开启UI界面方法卡住线程
                                        mBook.setDlPercent(100, Book.BookState.Started);
                                        BookList.AddNewTask(mBook, "remove rec", false);
                                    });
                                    //启动图书信息库的记录,下完一本书存一次
                                    bio.CreateInfo(mBook.BookFileName, (int)mBook.BookId);
                                }
                                //下载暂停，按钮显示为开始
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    // Posted on every normal exit, including completion.
                                    // Dispatcher calls run in the order they were posted, so this
                                    // runs after the update to 100 posted above.
                                    mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);
                                });
                            }
                            catch (Exception)
                            {
                                if (!(BookDownLoad.queue.Count > 0)) BookDownLoad.queueState = true;
                                mBook.DownloadState = true;
                                try
                                {
                                    if (fs != null)
                                        fs.Close();
                                    if (st != null)
                                        st.Close();
                                }
                                catch (Exception)
                                {

                                }
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);
                                });
                            }
                            // Starts the next queued book on this callback thread. Its stream and
                            // request replace this book's fields, which are no longer needed by
                            // now.
                            if (BookDownLoad.queue.Count > 0)
                            {
                                start();
                            }
                            else
                            {
                                BookDownLoad.queueState = true;
                            }

                        }), null);
                    }
                    catch (Exception)
                    {
                        // The request could not be made: the file is closed and the catch below
                        // moves on.
                        fs.Close();
                        throw;
                    }
                }
                catch (Exception)
                {
                    // A failure while opening the file or making the request shows this book
                    // paused, moves on to the next queued book, and resets the flag for this one.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);
                    });
                    start();
                    mBook.DownloadState = true;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Sizes the read buffer at one hundredth of the total, clamped between 1 KB and 64 KB.
        /// Examples: 100,000 bytes gives 1,000, raised to 1024; 3,000,000 gives 30,000; 10,000,000
        /// gives 100,000, cut to 65536. A zero or negative total also gives 1024.
        /// </summary>
        private static byte[] CreateReadBuffer(long totalBytes)
        {
            long size = totalBytes / 100;
            if (size < 1024)
                size = 1024;
            else if (size > 65536)
                size = 65536;
            return new byte[size];
        }

        /// <summary>
        /// Writes a finished cover download to the book's .jpg file and reloads its cover. A failed
        /// read writes nothing and leaves the existing cover as it is.
        /// </summary>
        private void webClient_CoverDownloadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (null != e.Error)
                return;
            Book mbook = null;
            if (BookList.DataCollection != null)
                foreach (var book in BookList.DataCollection)
                {
                    // Matches by the WebClient instance; if several books share it, the last match
                    // in the collection wins.
                    if (book.WebClientCover == (sender as WebClient))
                    {
                        mbook = book;
                    }
                }
            // A cover whose book is no longer in the list is discarded without being read.
            if (null != mbook)
            {
                string coverFileName = mbook.BookFileName.Replace(".ebk3", ".jpg");
                System.IO.Stream stream = e.Result;
                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // An existing file is deleted first because FileMode.CreateNew throws when the
                    // file exists.
                    if (isf.FileExists(coverFileName))
                        isf.DeleteFile(coverFileName);
                    byte[] buffer = new byte[1024];

                    IsolatedStorageFileStream writeStream = isf.OpenFile(coverFileName, FileMode.CreateNew);
                    using (IsolatedStorageFileStream fStream = writeStream)
                    {
                        int count = 0;
                        // Copies the response in 1 KB chunks until Read returns 0.
                        while ((count = stream.Read(buffer, 0, 1024)) > 0)
                            fStream.Write(buffer, 0, count);                       
                    }
                    stream.Close();
                }
                // Called after the write stream is disposed, so the complete file is on disk when
                // the cover is loaded.
                mbook.LoadCover();
            }
        }
    }
    /// <summary>
    /// Holds one page's position in a book: chapter and paragraph bounds, progress text and
    /// first/last flags. The properties only store what callers set; nothing here checks that start
    /// and end indexes agree.
    /// </summary>
    public class PageInfo
    {
        #region 属性

        //书的BookIndex
        private int _ReadIndex;
        /// <summary>
        /// 阅读进度 ReadIndex
        /// </summary>
        public int ReadIndex
        {
            get { return _ReadIndex; }
            set { _ReadIndex = value; }
        }

        private string _ProgressText;
        /// <summary>
        /// 进度文本
        /// </summary>
        public string ProgressText
        {
            get { return _ProgressText; }
            set { _ProgressText = value; }
        }

        private int _ChapterIndex;
        /// <summary>
        /// 章节索引
        /// </summary>
        public int ChapterIndex
        {
            get { return _ChapterIndex; }
            set { _ChapterIndex = value; }
        }
        private int _EndChapterIndex;
        /// <summary>
        /// 页的终止章节索引
        /// </summary>
        public int EndChapterIndex
        {
            get { return _EndChapterIndex; }
            set { _EndChapterIndex = value; }
        }
        private int _StartIndex;
        /// <summary>
        /// 当前页的第段索引
        /// </summary>
        public int StartIndex
        {
            get { return _StartIndex; }
            set { _StartIndex = value; }
        }
        private int _EndIndex;
        /// <summary>
        /// 页的结束段索引
        /// </summary>
        public int EndIndex
        {
            get { return _EndIndex; }
            set { _EndIndex = value; }
        }
        private string _Progress;
        /// <summary>
        /// 阅读进度
        /// </summary>
        public string Progress
        {
            get { return _Progress; }
            set { _Progress = value; }
        }

        private bool _IsLastPage;
        /// <summary>
        /// 页是否是最后一页
        /// </summary>
        public bool IsLastPage
        {
            get { return _IsLastPage; }
            set { _IsLastPage = value; }
        }

        private bool _IsFirstPage;
        /// <summary>
        /// 此页是否为第一页
        /// </summary>
        public bool IsFirstPage
        {
            get { return _IsFirstPage; }
            set { _IsFirstPage = value; }
        }
        private int _ChapterI;
        public int ChapterI
        {
            get { return _ChapterI; }
            set { _ChapterI = value; }
        }

        #endregion
    }
    /// <summary>
    /// Fetches home tile images into the /HomeTileImages folder of isolated storage and reads them
    /// back as bitmaps.
    /// </summary>
    public class HomeTileUrl
    {
        public HomeTileUrl()
        {
        }
        /// <summary>
        /// The download only starts here, and the file is read straight away. The bitmap is
        /// therefore the file stored before this call, or null if none exists yet; the new image is
        /// saved when its download completes. The same holds for the two methods below.
        /// </summary>
        public BitmapImage GetWomanUrl(string url)
        {
            SaveWebImage(url, "Woman.jpg");
            return ReadImageFile("/HomeTileImages/Woman.jpg");
        }
        public BitmapImage GetManUrl(string url)
        {
            SaveWebImage(url, "Man.jpg");
            return ReadImageFile("/HomeTileImages/Man.jpg");
        }
        public BitmapImage GetSellWellUrl(string url)
        {
            SaveWebImage(url, "SellWell.jpg");
            return ReadImageFile("/HomeTileImages/SellWell.jpg");
        }
        /// <summary>
        /// Returns null when the file is missing. SetSource reads the stream before it is disposed
        /// at the end of the using block.
        /// </summary>
        private BitmapImage ReadImageFile(string name)
        {
            using (IsolatedStorageFile isStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isStore.FileExists(name))
                {
                    using (IsolatedStorageFileStream stream = isStore.OpenFile(name, FileMode.Open))
                    {
                        BitmapImage image = new BitmapImage();
                        image.SetSource(stream);
                        return image;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Creates the folder on first use and overwrites any file with the same name. The whole
        /// stream is read into one array sized by its Length, so the stream must report a length.
        /// </summary>
        public void SaveStream(System.IO.Stream stream, string name)
        {
            var isf = IsolatedStorageFile.GetUserStoreForApplication();
            if (!isf.DirectoryExists("/HomeTileImages"))
            {
                isf.CreateDirectory("/HomeTileImages");
            }
            using (System.IO.Stream oStream = isf.OpenFile("/HomeTileImages/" + name, FileMode.Create))
            {
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                oStream.Write(bytes, 0, bytes.Length);
            }
        }
        /// <summary>
        /// Accepts relative or absolute URLs. The image is saved only when the read completes
        /// without an error; otherwise nothing is written.
        /// </summary>
        private void SaveWebImage(string url, string imageName)
        {
            WebClient client = new WebClient();
            client.OpenReadAsync(new Uri(url, UriKind.RelativeOrAbsolute));
            client.OpenReadCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    this.SaveStream(e.Result, imageName);
                }
            };
        }
    }
    /// <summary>
    /// Static helpers that query network state, isolated storage space and device or user
    /// properties.
    /// </summary>
    public class MobileUtil
    {
        public static bool IsNetWork()
        {
            return Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.IsNetworkAvailable;

        }
        public static long GetAvailableFreeSpace()
        {
            return IsolatedStorageFile.GetUserStoreForApplication().AvailableFreeSpace;
        }
        /// <summary>
        /// Only informs the user; callers carry on whether or not a network is available.
        /// </summary>
        public static void NetWorkInfo()
        {
            if (!IsNetWork())
            {
                MessageBox.Show("请检查手机是否开启飞行模式或者是否可以联网。");
            }
        }

        //设备固件版本
        public static string GetDeviceFirmwareVersion()
        {
            // GetValue returns an object, and ToString gives its text; the three methods below
            // work the same way with other property names.
            return Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceFirmwareVersion").ToString();
        }
        //设备硬件版本
        public static string GetDeviceHardwareVersion()
        {
            return Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceHardwareVersion").ToString();
        }
        //设备生产商
        public static string GetDeviceManufacturer()
        {
            return Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceManufacturer").ToString();
        }

        //设备名称
        public static string GetDeviceName()
        {
            return Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceName").ToString();
        }

        /// <summary>
        /// Writes each byte as a three-digit decimal and joins the results. Example: bytes 7, 42
        /// and 255 give "007042255".
        /// </summary>
        public static string GetDeviceUniqueId()
        {
            byte[] byteValue = Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];
            string strOutput = "";
            string ByteStr = "";
            foreach (byte byteTemp in byteValue)
            {
                ByteStr = byteTemp.ToString();

                // Padding keeps every byte to three digits, so the length of the result is always
                // three times the byte count.
                if (1 == ByteStr.Length)
                {
                    ByteStr = "00" + ByteStr;
                }
                else if (2 == ByteStr.Length)
                {
                    ByteStr = "0" + ByteStr;
                }
                strOutput += ByteStr;

            }
            return strOutput;
        }

        //包括存储在隔离存储中的所有数据的总量（以字节为单位），最终用户通过竞争那些可以被所有隔离存储文件共享和使用的内存资源可以分配更多的内存。
        public static long GetQuota()
        {
            // Total space granted to the app's store, as opposed to the free space returned by
            // GetAvailableFreeSpace.
            return IsolatedStorageFile.GetUserStoreForApplication().Quota;
        }

        /// <summary>
        /// 匿名ID，用户的ID
        /// </summary>
        /// <returns>
        /// id值取出来需要去除前面的2位，后面32位为中间的标识符
        /// </returns>
        public static string GetUserID()
        {
            object uniqueMicrosoftDeviceID;
            string Id = "";
            // A missing property gives the empty string, and so does a stored null.
            if (!Microsoft.Phone.Info.UserExtendedProperties.TryGetValue("ANID", out uniqueMicrosoftDeviceID))
            {
                return Id;
            }
            if (uniqueMicrosoftDeviceID == null)
            {
                return string.Empty;
            }
            Id = uniqueMicrosoftDeviceID as string;
            // The value must have at least 34 characters, or Substring throws
            // ArgumentOutOfRangeException.
            return Id.Substring(2, 32);
        }

        /// <summary>
        /// 获取版本
        /// http://developer.windowsphone.com/msdn/en-us/library/microsoft.phone.info.devicestatus.osversion(VS.92).aspx
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            // Joins the fixed prefix with the runtime OS version text, for example "windowsphone"
            // followed by the major.minor.build.revision digits.
            return "windowsphone" + Environment.OSVersion.Version;
        }
        /// <summary>
        /// 获取网络类型
        /// http://msdn.microsoft.com/zh-cn/library/microsoft.phone.net.networkinformation.networkinterface.networkinterfacetype.aspx
        /// </summary>
        /// <returns></returns>
        public static string NetWorkType()
        {
            // GSM maps to "2" and CDMA to "1"; Ethernet and Wi-Fi both map to "3", and every other
            // type gives the empty string.
            switch (Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType)
            {
                case Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.MobileBroadbandGsm:
                    return "2";
                case Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.MobileBroadbandCdma:
                    return "1";
                case Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.Ethernet:
                    return "3";
                case Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.Wireless80211:
                    return "3";
                default:
                    return "";
            }
        }
    }
}
