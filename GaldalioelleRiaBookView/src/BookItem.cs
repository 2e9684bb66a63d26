/*
 * Keeps the app's bookshelf as one static ObservableCollection of Book objects. The collection is
 * built from the .ebk3 and .txt files in isolated storage and merged with the unfinished downloads
 * recorded in the task file elleRiaTasks.tsk. InitData fills the collection from the storage files
 * first and then calls LoadTasks, which replaces or appends an entry for each task record. The
 * AddNewTask overloads rewrite that task file from the collection. The task file holds a header
 * line followed by four lines per book: name, file name, id and download percent. Book raises
 * PropertyChanged for most display properties, so bound views follow download progress, cover and
 * menu visibility.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// Static members hold and persist the shared collection; the instance method book() only reads
    /// the task file and leaves the collection alone.
    /// </summary>
    public class BookList
    {
        public BookList() { }
        /// <summary>
        /// Returns a fresh list of task records whose book file is not yet present in isolated
        /// storage; records whose file exists are skipped. Returns an empty list when the task file
        /// does not exist.
        /// </summary>
        public System.Collections.Generic.List<Book> book()
        {
            System.Collections.Generic.List<Book> vec = new System.Collections.Generic.List<Book>();
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();

            string taskFileName = "elleRiaTasks.tsk";
            if (isoFile.FileExists(taskFileName))
            {
                IsolatedStorageFileStream isoStream = isoFile.OpenFile(taskFileName, FileMode.Open, FileAccess.Read);
                using (StreamReader reader = new StreamReader(isoStream))
                {
                    string mTaskFileName = reader.ReadLine();
                    string mBookName, mBookFileName;
                    string strBookId = "0";

                    // The header line must be non-empty for any record to be read. The header is
                    // never reread inside the loop, so the loop ends when the id line read at end
                    // of file comes back null.
                    while (mTaskFileName != null && mTaskFileName.Length > 0 && strBookId != null)
                    {
                        mBookName = reader.ReadLine(); //book Name
                        mBookFileName = reader.ReadLine(); //book file name
                        strBookId = reader.ReadLine();
                        // The percent line is read only to keep the four-line alignment; its value
                        // is dropped here.
                        reader.ReadLine(); //download percent
                        // At end of file mBookFileName is null, so the final pass adds nothing.
                        if (mBookFileName != null && !isoFile.FileExists(mBookFileName))
                        {
                            Book mBook = new Book(mBookName, mBookFileName);
                            mBook.BookId = uint.Parse(strBookId);
                            vec.Add(mBook);
                        }
                    }
                }
            }

            return vec;
        }
        /// <summary>
        /// Shared by every caller of the static members. It is null until InitData assigns it, so
        /// AddNewTask and LoadTasks need InitData to have run first.
        /// </summary>
        private static ObservableCollection<Book> dataCollection;
        public static ObservableCollection<Book> DataCollection
        {
            get { return dataCollection; }
            set { dataCollection = value; }
        }

        /// <summary>
        /// Optionally puts mBook at the front of the shared collection, then rewrites the whole
        /// task file from it. FileMode.Create truncates any existing file, so afterwards the file
        /// holds only books whose DownloadPercent is non-negative and not 100. Completed books drop
        /// out of it.
        /// </summary>
        public static void AddNewTask(Book mBook, string DownloadUrl, bool bAddToList)
        {
            if (bAddToList)
            {
                DataCollection.Insert(0, mBook);
            }
            Book mTaskBook;
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream("elleRiaTasks.tsk", FileMode.Create, isoFile));
            string strFilename = "elleRiaTasks.tsk";
            // Header line; both readers require it to be non-empty before they read any record.
            writer.WriteLine(strFilename);
            // Persist the user's information.
            for (int i = 0; i < DataCollection.Count; ++i)
            {
                mTaskBook = DataCollection[i];
                // Example: books at 100, 40 and 0 percent give records for the 40 and 0 books
                // only.
                if (mTaskBook.DownloadPercent >= 0 && mTaskBook.DownloadPercent != 100)
                {
                    writer.WriteLine(mTaskBook.BookName);
                    writer.WriteLine(mTaskBook.BookFileName);
                    writer.WriteLine(mTaskBook.BookId);
                    // Written last so each record is exactly four lines, the layout book() and
                    // LoadTasks read back.
                    writer.WriteLine((int)mTaskBook.DownloadPercent);
                }
            }
            // Closing flushes the buffered lines to the file; until then the truncated file may
            // hold none of them.
            writer.Close();
        }

        /// <summary>
        /// Rewrites the task file from the current collection in the same way as the other
        /// overload, without inserting a book first.
        /// </summary>
        public static void AddNewTask()
        {
            Book mTaskBook;
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream("elleRiaTasks.tsk", FileMode.Create, isoFile));
            string strFilename = "elleRiaTasks.tsk";
            writer.WriteLine(strFilename);
            // Persist the user's information.
            for (int i = 0; i < DataCollection.Count; ++i)
            {
                mTaskBook = DataCollection[i];
                if (mTaskBook.DownloadPercent >= 0 && mTaskBook.DownloadPercent != 100)
                {
                    writer.WriteLine(mTaskBook.BookName);
                    writer.WriteLine(mTaskBook.BookFileName);
                    writer.WriteLine(mTaskBook.BookId);
                    writer.WriteLine((int)mTaskBook.DownloadPercent);
                }
            }
            writer.Close();
        }
        /// <summary>
        /// Merges each task record into the static DataCollection as a paused Book carrying its
        /// saved percent. A record whose BookName matches an existing entry replaces that entry,
        /// and the replacement moves to the end; otherwise the record is appended. Example: shelf
        /// [A, B] plus a record for A at 40 gives [B, A], with A paused at 40%. A missing task file
        /// makes OpenFile throw, which InitData catches.
        /// </summary>
        public static void LoadTasks(ObservableCollection<Book> mDataCollection)
        {
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            IsolatedStorageFileStream isoStream = isoFile.OpenFile("elleRiaTasks.tsk", FileMode.Open, FileAccess.Read);

            using (StreamReader reader = new StreamReader(isoStream))
            {
                int i;
                string mFileName = reader.ReadLine();
                string mBookName, mBookFileName;

                string strBookId = "0";
                // EndOfStream stops the loop once only the header has been read or after the last
                // full record.
                while (mFileName.Length > 0 && strBookId != null && !reader.EndOfStream)
                {
                    mBookName = reader.ReadLine(); //book Name
                    mBookFileName = reader.ReadLine(); //book file name
                    strBookId = reader.ReadLine();
                    // A record cut short yields a null line here, and int.Parse throws on it.
                    int iDownloadPercent = int.Parse(reader.ReadLine());
                    //实现从task文件中读取已下载过的Book项，并判断是否存在于BookList中
                    if (null != mBookFileName)
                    {
                        Book mBook = new Book(mBookName, mBookFileName);
                        mBook.BookId = uint.Parse(strBookId);
                        // Restored downloads always start paused, so setDlPercent shows the start
                        // menu and a comment beginning with "暂停".
                        mBook.setDlPercent((short)iDownloadPercent, Book.BookState.Paused);

                        for (i = 0; i < DataCollection.Count; ++i)
                        {
                            if (DataCollection[i].BookName.ToString() == mBook.BookName.ToString())
                            {
                                DataCollection.Remove(DataCollection[i]);
                                DataCollection.Add(mBook);
                                break;
                            }
                        }
                        // i equals Count only when no name matched; after a replacement, break
                        // leaves i below Count because Remove and Add keep Count unchanged.
                        if (i == DataCollection.Count)
                        {
                            DataCollection.Add(mBook);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Rebuilds DataCollection from scratch. Every .ebk3 file and every .txt file becomes a
        /// completed Book, and LoadTasks then merges the saved downloads. Any exception is
        /// swallowed. A missing task file therefore leaves just the shelf entries, and an earlier
        /// failure leaves the collection partly filled or empty.
        /// </summary>
        public static void InitData()
        {
            //从书架中添加所有的Book对象，
            DataCollection = new ObservableCollection<Book>();
            try
            {
                Regex mImageRegex = new Regex(@"^.+\.(jpg)|(gif)|(swf)|(jpeg)$ ");
                IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
                string[] ebook3Names = isoFile.GetFileNames("*.ebk3");
                string[] txtNames = isoFile.GetFileNames("*.txt");
                // The .ebk3 names come first, then the .txt names, which sets the initial shelf
                // order.
                string[] fileNames = new string[ebook3Names.Length + txtNames.Length];
                ebook3Names.CopyTo(fileNames, 0);
                txtNames.CopyTo(fileNames, ebook3Names.Length);
                foreach (string name in fileNames)
                {
                    string format = System.IO.Path.GetExtension(name);//Path 与主代码冲突
                    // The display name drops the extension text wherever it occurs, so "tale.ebk3"
                    // becomes "tale". The four-argument constructor marks the book at 100% and
                    // looks up its stored info by file name.
                    DataCollection.Add(new Book(name.Replace(".ebk3", "").Replace(".txt", ""), name, format, 100));
                }

                LoadTasks(DataCollection);
            }
            catch (Exception e)
            {
            }
        }

        public static int SerialBookCount = 0; //系列图书本地缓存数量
    }

    /// <summary>
    /// Bindable model of one book. Most display setters raise PropertyChanged through
    /// onPropertyChanged. BookName, BookFileName, BookId, ReadPercent, bSeriel, DownloadState and
    /// BookTypeId raise no event, so later changes to them do not refresh bound views.
    /// </summary>
    public class Book : INotifyPropertyChanged
    {
        /// <summary>
        /// A single instance shared by all books for loading and updating stored book info.
        /// </summary>
        public static BookInfoOpera bio = new BookInfoOpera();

        private short priDownloadPercent;

        //string that stores the download status
        public string priComment;
        /// <summary>
        /// Set only by initBook and setDlPercent here; it picks which menu, icon and comment prefix
        /// setDlPercent shows.
        /// </summary>
        public BookState State;
        /// <summary>
        /// Public backing fields of bMenuStart, bMenuPause and bMenuToStartWin; writing them
        /// directly skips the notification.
        /// </summary>
        public Visibility bpriMenuStart;
        public Visibility bpriMenuPause;
        public Visibility bpriMenuToStartWin;
        public DateTime lastRead;
        public BitmapImage priBookCover;

        public bool downloadState = true;
        public int _BookTypeId = 0;
        /// <summary>
        /// Returned only while DownloadPercent is not 100.
        /// </summary>
        private Visibility progressBarVisibility;

        public event PropertyChangedEventHandler PropertyChanged;
        public enum BookState
        {
            Paused = 0, // The download is paused. 
            Started = 1  // The download is in progress 
        }
        public string BookName { get; set; }
        public string BookFileName { get; set; }
        public uint BookId { get; set; }
        public short ReadPercent { get; set; }
        public bool bSeriel { get; set; }
        public WebClient WebClient { get; set; }
        public WebClient WebClientCover { get; set; }
        public short DownloadPercent
        {
            get
            {
                return priDownloadPercent;
            }
            set
            {
                priDownloadPercent = value;
                onPropertyChanged(this, "DownloadPercent");
            }
        }
        public string Comment
        {
            get
            {
                return priComment;
            }
            set
            {
                priComment = value;
                onPropertyChanged(this, "Comment");
            }
        }
        /// <summary>
        /// Defaults to the pause icon. setDlPercent gives a paused download start.png and a running
        /// one pause.png.
        /// </summary>
        private ImageSource warningImage = new BitmapImage(new Uri("/Images/pause.png", UriKind.Relative));
        public ImageSource WarningImage
        {
            get { return warningImage; }
            set
            {
                warningImage = value;
                onPropertyChanged(this, "WarningImage");
            }
        }
        public bool DownloadState
        {
            get { return downloadState; }
            set { downloadState = value; }
        }
        public int BookTypeId
        {
            get { return _BookTypeId; }
            set { _BookTypeId = value; }
        }
        public string bookDownload { get; set; }
        public DateTime LastRead
        {
            get
            {
                return lastRead;
            }
            set
            {
                lastRead = value;
                onPropertyChanged(this, "LastRead");
            }
        }
        private Visibility selectState = Visibility.Collapsed;
        public Visibility SelectState
        {
            get
            {
                return selectState;
            }
            set
            {
                selectState = value;
                onPropertyChanged(this, "SelectState");
            }
        }
        private Visibility editState = Visibility.Collapsed;
        public Visibility EditState
        {
            get
            {
                return editState;
            }
            set
            {
                editState = value;
                onPropertyChanged(this, "EditState");
            }
        }
        public BitmapImage BookCover
        {
            get { return priBookCover; }
            set
            {
                priBookCover = value;
                onPropertyChanged(this, "BookCover");
            }
        }
        public Visibility bMenuToStartWin
        {
            get
            {
                return bpriMenuToStartWin;
            }
            set
            {

                bpriMenuToStartWin = value;
                onPropertyChanged(this, "bMenuToStartWin");
            }
        }
        public Visibility bMenuStart
        {
            get
            {
                return bpriMenuStart;
            }
            set
            {
                bpriMenuStart = value;
                onPropertyChanged(this, "bMenuStart");
            }
        }
        public Visibility bMenuPause
        {
            get
            {
                return bpriMenuPause;
            }
            set
            {
                bpriMenuPause = value;
                onPropertyChanged(this, "bMenuPause");
            }
        }
        private Visibility updateImageVisibility = Visibility.Collapsed;
        /// <summary>
        /// Raises PropertyChanged for sender. A DownloadPercent change that lands on 100 first
        /// collapses the progress bar, whose setter re-enters here under a different name, so the
        /// nesting stops after one level. The bar notification is raised before the percent
        /// notification.
        /// </summary>
        void onPropertyChanged(object sender, string propertyName)
        {
            if (((Book)sender).DownloadPercent == 100 && propertyName == "DownloadPercent")
                ((Book)sender).ProgressBarVisibility = Visibility.Collapsed;
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }
		/// <summary>
		/// Reports Collapsed whenever the download is complete, whatever value was stored.
		/// </summary>
		public Visibility ProgressBarVisibility {
            get
            {
                if (DownloadPercent == 100)
                    return Visibility.Collapsed;
                else return progressBarVisibility;
            }
            set
            {
                progressBarVisibility = value;
                onPropertyChanged(this, "ProgressBarVisibility");
            }
        }
        public Visibility UpdateImageVisibility
        {
            get
            {
                return updateImageVisibility;
            }
            set
            {
                updateImageVisibility = value;
                onPropertyChanged(this, "UpdateImageVisibility");
            }
        }

        /// <summary>
        /// Builds a task entry: fields reset by initBook, DownloadPercent 0, LastRead from stored
        /// info looked up by book name when present, and a cover from isolated storage. Callers set
        /// BookId and the percent afterwards.
        /// </summary>
        public Book(string bookName, string bookFileName)
        {
            this.initBook();
            this.BookName = bookName;
            this.BookFileName = bookFileName;
            BookInfo mBookInfo = bio.LoadInfo(bookName);
            if (mBookInfo != null)
            {
                this.LastRead = mBookInfo.LastRead;
            }
            LoadCover();
        }
        /// <summary>
        /// Stores the new type id locally before calling bio.Update, so the local value changes
        /// whatever bio.Update returns for this file name.
        /// </summary>
        public bool Update(int bookTypeId)
        {
            this.BookTypeId = bookTypeId;
            return bio.Update(BookFileName, this.BookTypeId);
        }
        /// <summary>
        /// Builds a completed book at DownloadPercent 100. Its type id and LastRead come from info
        /// looked up by book name, with type 0 when there is none. Its comment is read from
        /// isolated storage under the key of the file name plus "Comment".
        /// </summary>
        public Book(string bookName, string bookFileName, int downloadPercent)
        {
            this.initBook();
            this.BookName = bookName;
            this.BookFileName = bookFileName;
            this.DownloadPercent = 100;
            BookInfo mBookInfo = bio.LoadInfo(bookName);
            if (mBookInfo != null)
            {
                this.BookTypeId = bio.LoadInfo(bookName).BookTypeId;
                this.LastRead = mBookInfo.LastRead;
            }
            else
            {
                this.BookTypeId = 0;
            }

            this.Comment = IsolatedStorageHelper.GetObject<string>(bookFileName + "Comment");
            LoadCover();
        }
        /// <summary>
        /// Differs from the three-argument constructor in two ways: it looks up info by file name
        /// instead of book name, and it loads no comment. InitData uses it for every file on the
        /// shelf.
        /// </summary>
        public Book(string bookName, string bookFileName, string format, int downloadPercent)
        {
            this.initBook();
            this.BookName = bookName;
            this.BookFileName = bookFileName;
            this.DownloadPercent = 100;
            BookInfo mBookInfo = null;
            mBookInfo = bio.LoadInfo(bookFileName);
            if (mBookInfo != null)
            {
                this.BookTypeId = mBookInfo.BookTypeId;
                this.LastRead = mBookInfo.LastRead;
            }
            else
            {
                this.BookTypeId = 0;
            }
            LoadCover();
        }
        /// <summary>
        /// Resets the fields the constructors rely on. When called from a constructor, the
        /// notifying setters here find no handler attached yet.
        /// </summary>
        public void initBook()
        {
            this.BookName = null;
            this.BookFileName = null;
            // Cleared so that LoadCover, which returns early when a cover exists, goes on to load
            // one.
            this.BookCover = null;
            this.BookId = 0;
            this.bSeriel = false;
            this.bMenuPause = Visibility.Collapsed;
            this.bMenuStart = Visibility.Collapsed;
            this.bMenuToStartWin = Visibility.Visible;
            this.State = BookState.Paused;
            this.DownloadPercent = 0;
            this.BookTypeId = 0;
        }
        /// <summary>
        /// Sets the percent and state, then matches the menus, icon and comment to them. At 100,
        /// both download menus hide, the to-start menu shows, the comment is a single space and the
        /// icon is left unchanged. Below 100, the state picks the visible menu, the icon and the
        /// prefix, and the percent is appended: 40 while Paused gives "暂停 已完成40%".
        /// </summary>
        public void setDlPercent(short mPercent, BookState mState)
        {
            this.DownloadPercent = mPercent;
            this.State = mState;
            if (100 == this.DownloadPercent)
            {
                this.Comment = " ";
                this.bMenuStart = Visibility.Collapsed;
                this.bMenuPause = Visibility.Collapsed;
                this.bMenuToStartWin = Visibility.Visible;
                return;
            }
            switch (this.State)
            {
                case BookState.Paused:
                    this.bMenuStart = Visibility.Visible;
                    this.bMenuPause = Visibility.Collapsed;
                    this.WarningImage = new BitmapImage(new Uri("/Images/start.png", UriKind.Relative));
                    this.Comment = "暂停 ";
                    break;
                case BookState.Started:
                    this.bMenuPause = Visibility.Visible;
                    this.bMenuStart = Visibility.Collapsed;
                    this.WarningImage = new BitmapImage(new Uri("/Images/pause.png", UriKind.Relative));
                    this.Comment = "开始 ";
                    break;
            }
            this.Comment += "已完成" + this.DownloadPercent + "%";
            // Only a finished book offers the to-start menu.
            this.bMenuToStartWin = Visibility.Collapsed;
        }
        /// <summary>
        /// Loads the cover once, from a .jpg named after the book file. "a.ebk3" maps to "a.jpg".
        /// Any other name is lower-cased before ".txt" becomes ".jpg", so "Tale.TXT" looks for
        /// "tale.jpg". A missing file or any read or decode error leaves BookCover null.
        /// </summary>
        public void LoadCover()
        {
            if (null != this.BookCover)
            {
                return;
            }
            // IndexOf must be above 0, so a name that starts with ".ebk3" takes the lower-case
            // branch.
            string strFileName = this.BookFileName.IndexOf(".ebk3") > 0 ?
            this.BookFileName.Replace(".ebk3", ".jpg") : this.BookFileName.ToLower().Replace(".txt", ".jpg");
            try
            {
                //使用IsolatedStorageHelper读取图片还是有问题需要调用mainPage中的函数
                IsolatedStorageFile isoStoreFile = IsolatedStorageFile.GetUserStoreForApplication();
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoFile.FileExists(strFileName))
                    {
                        using (IsolatedStorageFileStream isoStream = isoStoreFile.OpenFile(strFileName, FileMode.Open, FileAccess.Read))
                        {
                            // The whole file is copied into memory so the image decodes from a
                            // MemoryStream that stays usable after the storage stream is disposed.
                            byte[] buffer = new byte[isoStream.Length];
                            isoStream.Read(buffer, 0, buffer.Length);
                            isoStream.Dispose();
                            MemoryStream ms = new MemoryStream(buffer);
                            this.BookCover = new BitmapImage();
                            this.BookCover.SetSource(ms);
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
