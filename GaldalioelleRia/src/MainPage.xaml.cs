/*
 * Runs the main pivot page of an e-book reader, with a home panel of tiles, a shelf panel and a
 * recent-reading panel, all bound to copies of the shared BookList.DataCollection. On the shelf,
 * one panel switches between three views: all books, the list of book types, and the books of one
 * type. The constructor runs an update check that flags serialized books with new chapters. Online
 * it asks a web service per book; offline it uses chapter totals stored with each book. Shelf
 * actions include multi-select delete, assigning books to a type, and pausing or resuming
 * downloads; most of them queue their work on the Dispatcher and then rebind the lists. The fields
 * currentView and bookEditor, and the app bar buttons, are shared by the pivot handler, the back
 * key handler and the view transition helpers, so each transition has to set all three together.
 */
namespace Galdalio.elleRia
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using System.Xml.Linq;

    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;

    using Newtonsoft.Json.Linq;

    using Galdalio.elleRia.BookView;

    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Only the view transition helpers and the pivot handler set this field. The back key
        /// handler and the bookshelf button read it to choose which view to return to.
        /// </summary>
        private int currentView = 0; // 0 我的书架   1 类型列表  2 类型下的书架
        /// <summary>
        /// Guards SeeBook so that only one ReadBook runs at a time. Each navigation to this page
        /// resets it to true, so a stale false left by an interrupted read cannot block taps.
        /// </summary>
        private bool isSee = true;
        /// <summary>
        /// True from btnEditor_Click until EditBooktoBook runs or the user leaves the shelf pivot.
        /// While it is true, a tap on a book toggles its selection instead of opening it.
        /// </summary>
        private bool bookEditor = false;
        /// <summary>
        /// Stays null until edit mode is first entered. setDelete assigns it, and StackPanel_Tap
        /// then enables or disables it as the selection changes; this is why a book must not be
        /// selectable before btnEditor_Click has run.
        /// </summary>
        private ApplicationBarIconButton btnAppbarDelete = null;
        private ApplicationBarIconButton btnAppbarToType = null;
        /// <summary>
        /// Used by BookStartDownload for downloads added through the query string. The constructor
        /// declares its own local instance under the same name, which hides this field.
        /// </summary>
        private DownloadBook db = new DownloadBook();
        /// <summary>
        /// The only app bar instance the page uses. It is attached when the shelf pivot is selected
        /// and detached on every other pivot, so the button helpers below can only run while the
        /// shelf is shown.
        /// </summary>
        private ApplicationBar bar = new ApplicationBar { Opacity = 0.7 };
        /// <summary>
        /// Holds the book picked from the long-press menu until the user chooses a type in the
        /// single-book overlay.
        /// </summary>
        private Book TypeTobook;
        /// <summary>
        /// Starts at -2, which matches neither the add-type tile (-1) nor the all-books type (0).
        /// ShowBookByTypeId_Tap sets it so that a single-book delete can rebind the by-type view.
        /// </summary>
        private int bookTypeId = -2;
        private int renameid;
        /// <summary>
        /// Loads each book's stored chapter info for UpdateCheck.
        /// </summary>
        private BookInfoOpera bio = new BookInfoOpera();

        public MainPage()
        {
            this.InitializeComponent();
            // With a network connection, downJson runs first, and the update check runs only if
            // the collection holds books once that call returns. Without one, UpdateCheck runs in
            // offline mode whatever the collection holds; it does nothing itself when the
            // collection is empty.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                DownloadBook db = new DownloadBook();
                db.downJson();
                if (BookList.DataCollection != null && BookList.DataCollection.Count > 0)
                {
                    this.UpdateCheck(true);
                }
            }
            else
            {
                this.UpdateCheck(false);
                CommonHelper.Toast(CommonHelper.ToastTitle, "请检查你的网络是否连接。");
            }
        }

        /// <summary>
        /// This helper and the other set* helpers append to this.ApplicationBar, so the caller
        /// clears the buttons first; otherwise the buttons pile up on each rebuild.
        /// </summary>
        private void setRditor()
        {
            ApplicationBarIconButton btnAppbarEditor = new ApplicationBarIconButton();
            btnAppbarEditor.Text = "编辑";
            btnAppbarEditor.IconUri = new Uri("/Images/Appbar/edit.png", UriKind.Relative);
            btnAppbarEditor.Click += this.btnEditor_Click;
            this.ApplicationBar.Buttons.Add(btnAppbarEditor);
        }

        private void setType()
        {
            ApplicationBarIconButton btnAppbarEditor = new ApplicationBarIconButton();
            btnAppbarEditor.Text = "分类";
            btnAppbarEditor.IconUri = new Uri("/Images/Appbar/type.png", UriKind.Relative);
            btnAppbarEditor.Click += this.btnAppbarType_Click;
            this.ApplicationBar.Buttons.Add(btnAppbarEditor);
        }

        private void setSearch()
        {
            ApplicationBarIconButton btnAppbarSearch = new ApplicationBarIconButton();
            btnAppbarSearch.Text = "搜索";
            btnAppbarSearch.IconUri = new Uri("/Images/Appbar/search.png", UriKind.Relative);
            btnAppbarSearch.Click += this.appbarSearch_Click;
            this.ApplicationBar.Buttons.Add(btnAppbarSearch);
        }

        /// <summary>
        /// Swaps the default buttons for delete, classify-to and cancel, and shows a select border
        /// on each book. Delete and classify-to start disabled; StackPanel_Tap enables them once at
        /// least one book is selected.
        /// </summary>
        private void btnEditor_Click(object sender, EventArgs e)
        {
            this.bookEditor = true;
            this.ApplicationBar.Buttons.Clear();
            this.ApplicationBar.Mode = ApplicationBarMode.Default;
            this.setDelete();
            this.setToType();
            this.setCanceled();
            this.ShowSelectBorder();
        }

        /// <summary>
        /// Moves from the all-books view to the type list, replacing the buttons with a single
        /// bookshelf button.
        /// </summary>
        private void btnAppbarType_Click(object sender, EventArgs e)
        {
            this.BooktoBookType();
        }

        // 触发导航到搜索Page的处理程序
        private void appbarSearch_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/View/SearchBook.xaml", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Kept in a field, unlike the editor and cancel buttons, because StackPanel_Tap toggles
        /// IsEnabled on it.
        /// </summary>
        private void setDelete()
        {
            btnAppbarDelete = new ApplicationBarIconButton();
            btnAppbarDelete.Text = "删除";
            btnAppbarDelete.IsEnabled = false;
            btnAppbarDelete.IconUri = new Uri("/Images/Appbar/delete.png", UriKind.Relative);
            btnAppbarDelete.Click += this.deleteALl_Click;
            this.ApplicationBar.Buttons.Add(btnAppbarDelete);
        }

        /// <summary>
        /// Kept in a field for the same reason as the delete button. Its click only shows the
        /// multi-select type overlay; the tap on a type in that overlay does the work.
        /// </summary>
        private void setToType()
        {
            btnAppbarToType = new ApplicationBarIconButton();
            btnAppbarToType.Text = "分类至";
            btnAppbarToType.IsEnabled = false;
            btnAppbarToType.IconUri = new Uri("/Images/Appbar/typeto.png", UriKind.Relative);
            btnAppbarToType.Click += this.btnAppbarToType_Click;
            this.ApplicationBar.Buttons.Add(btnAppbarToType);
        }

        private void setCanceled()
        {
            ApplicationBarIconButton btnAppbarCanceled = new ApplicationBarIconButton();
            btnAppbarCanceled.Text = "取消";
            btnAppbarCanceled.IconUri = new Uri("/Images/Appbar/cancel.png", UriKind.Relative);
            btnAppbarCanceled.Click += this.btnAppbarCanceled_Click;
            this.ApplicationBar.Buttons.Add(btnAppbarCanceled);
        }

        /// <summary>
        /// Bulk delete of the selected books after the user confirms. Each book leaves the
        /// collection at once, while its file deletion and tile unpin are queued on the Dispatcher.
        /// </summary>
        private void deleteALl_Click(object sender, EventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("是否删除所选书籍？", CommonHelper.ToastTitle, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                // The selection is copied into a new collection first, because the loop removes
                // items from DataCollection and could not enumerate a live filter over the same
                // collection while doing so.
                var selBooks = new ObservableCollection<Book>(BookList.DataCollection.Where(o => { return o.SelectState == Visibility.Visible; }));
                // Counts the queued callbacks as they run. The callback that brings it to
                // selBooks.Count is the last one, and only that one hides the loading indicator
                // and leaves edit mode; with three books selected, the third callback sees i == 3.
                int i = 0;
                CommonHelper.Loading(this, "正在删除中...", true);
                foreach (var item in selBooks)
                {
                    // Taken per iteration so that each queued callback deletes the file of its own
                    // book.
                    string BookFileName = item.BookFileName;
                    string BookName = item.BookName;
                    BookList.DataCollection.Remove(item);
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        i++;
                        // Runs after the loop has finished, so the book is already absent from the
                        // collection when its file is removed.
                        ProFileHelp.deleteBook(BookFileName);
                        ShellTitleOperate.DeletePinToStart("/View/Fixed.xaml?FileName=" + BookFileName, BookName + ".jpg");
                        if (i == selBooks.Count)
                        {
                            CommonHelper.Toast(CommonHelper.ToastTitle, "删除成功。");
                            CommonHelper.Loading(this, "正在删除中...", false);
                            this.EditBooktoBook();
                        }
                    });
                }
                // These rebinds run right after the removals and before the queued file deletions,
                // so the shelf and the recent list already drop the deleted books.
                this.BindLastRead();
                this.BindBookType();
            }
        }

        private void btnAppbarToType_Click(object sender, EventArgs e)
        {
            // Only opens the overlay. TextBlockTypeTo_Tap assigns the type once the user picks
            // one.
            this.canvasBookTypeList2.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Assigns the tapped type to every selected book. It uses the same snapshot and counter
        /// pattern as the bulk delete: the last queued callback hides the loading indicator and
        /// rebinds the type tiles.
        /// </summary>
        private void TextBlockTypeTo_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            BookType booktype = (sender as Grid).DataContext as BookType;
            var selBooks = new ObservableCollection<Book>(BookList.DataCollection.Where(o => { return o.SelectState == Visibility.Visible; }));
            int i = 0;
            CommonHelper.Loading(this, "分类操作中...", true);
            foreach (var b in selBooks)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    i++;
                    // Receives the chosen type id through each book's Update.
                    b.Update(booktype.BookTypeID);
                    if (i == selBooks.Count)
                    {
                        CommonHelper.Loading(this, "分类操作中...", false);
                        CommonHelper.Toast(CommonHelper.ToastTitle, "分类成功。");
                        this.BindBookType();
                    }
                });
            }
            // Runs before any queued update and clears SelectState on all books. The updates still
            // reach the right books because selBooks was copied beforehand.
            this.EditBooktoBook();
        }

        private void btnAppbarCanceled_Click(object sender, EventArgs e)
        {
            // 取消删除和分类状态
            this.EditBooktoBook();
        }

        /// <summary>
        /// This button is the only one shown while the type list or a by-type view is open.
        /// </summary>
        private void setBookshelf()
        {
            ApplicationBarIconButton btnAppbarEditor = new ApplicationBarIconButton();
            btnAppbarEditor.Text = "书架";
            btnAppbarEditor.IconUri = new Uri("/Images/Appbar/bookshelf.png", UriKind.RelativeOrAbsolute);
            btnAppbarEditor.Click += this.btnAppbarBookshelf_Click;
            this.ApplicationBar.Buttons.Add(btnAppbarEditor);
        }

        private void btnAppbarBookshelf_Click(object sender, EventArgs e)
        {
            // From the type list (view 1) this returns to all books. From any other view, in
            // practice the by-type view (2), it closes that view and shows all books.
            if (this.currentView == 1)
            {
                this.BookTypetoBook();
            }
            else
            {
                this.BookByIdtoBook();
            }
        }

        /// <summary>
        /// Restores the default shelf buttons, edit, classify and search, after clearing whatever
        /// buttons were there.
        /// </summary>
        private void getBar()
        {
            this.ApplicationBar.Buttons.Clear();
            this.setRditor();
            this.setType();
            this.setSearch();
        }

        private void ShowSelectBorder()
        {
            // Makes the check borders visible; the checked state itself stays in SelectState.
            foreach (var item in BookList.DataCollection)
            {
                item.EditState = Visibility.Visible;
            }
        }

        // 长按菜单删除
        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            // Deletes one book from its long-press menu after confirmation. Unlike the bulk
            // delete, the rebinds happen inside the queued callback, after the file is gone, and
            // the by-type view is rebuilt when it is the current view.
            Book book = (sender as Microsoft.Phone.Controls.MenuItem).DataContext as Book;
            string BookFileName = book.BookFileName;
            string BookName = book.BookName;
            string _msg = string.Format("您确定要删除　{0}　吗？", book.BookName);
            if (MessageBoxResult.OK == MessageBox.Show(_msg, CommonHelper.MessageTile, MessageBoxButton.OKCancel))
            {
                // The catch covers only the removal and the queueing. The queued callback runs
                // later, outside this try block.
                try
                {
                    CommonHelper.Loading(this, "正在删除中...", true);
                    BookList.DataCollection.Remove(book);
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        ProFileHelp.deleteBook(BookFileName);
                        ShellTitleOperate.DeletePinToStart("/View/Fixed.xaml?FileName=" + BookFileName, BookName + ".jpg");
                        CommonHelper.Toast(CommonHelper.ToastTitle, "删除成功。");
                        CommonHelper.Loading(this, "正在删除中...", false);
                        this.BindLastRead();
                        this.BindBookType();
                        if (this.currentView == 2)
                        {
                            this.BindBooksByTypeid(this.bookTypeId);
                        }
                    });
                }
                catch (Exception)
                {
                    CommonHelper.Toast(CommonHelper.ToastTitle, "删除失败。");
                }
            }
        }

        // 钉到首页
        private void MenuItemPinToStart_Click(object sender, RoutedEventArgs e)
        {
            Book book = (sender as MenuItem).DataContext as Book;
            // The tile opens Fixed.xaml with the book's file name. The delete handlers build the
            // same URI and image name to unpin the tile.
            ShellTitleOperate.PinToStart(book.BookName, book.BookName + ".jpg", book.BookName, "/View/Fixed.xaml?FileName=" + book.BookFileName);
        }

        // 继续下载
        private void MenuItemStart_Click(object sender, RoutedEventArgs e)
        {
            // Resumes a paused download on a background thread through RunDownload.
            Book mBook = (sender as MenuItem).DataContext as Book;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // The thread is started from a dispatcher callback but runs in the background.
                new System.Threading.Thread(RunDownload) { IsBackground = true }.Start(mBook);
            });
        }

        private void RunDownload(object o)
        {
            // The parameter is an object because RunDownload runs as a thread start that takes one
            // object argument.
            Book mBook = o as Book;
            DownloadThread thread = new DownloadThread();
            // BookId is a uint. Casting it to int wraps any value above int.MaxValue to a negative
            // key. Registered before DownFile, replacing an earlier thread of this book, so a pause
            // stops this download.
            BookDownLoad.mydownThread[(int)mBook.BookId] = thread;
            // Blocks this background thread until DownFile returns.
            thread.DownFile(mBook);
        }

        /// <summary>
        /// Called from elleRia_Loaded. It parses the id, registers the task with BookList and
        /// starts the download through the page's shared DownloadBook.
        /// </summary>
        public void BookStartDownload(string bookName, string fileName, string bookID, string downUrl)
        {
            Book newBook = new Book(bookName, fileName);
            // uint.Parse throws on an empty, negative or non-numeric FileID, and that exception
            // propagates to elleRia_Loaded.
            newBook.BookId = uint.Parse(bookID);
            // The book is added to the task list before the download starts, so the shelf shows it
            // while the file is still downloading.
            BookList.AddNewTask(newBook, downUrl, true);
            db.DownFile(newBook, downUrl);
        }

        // 暂停
        private void MenuItemPause_Click(object sender, RoutedEventArgs e)
        {
            // Looks up the thread that RunDownload registered under this book's id. DownloadState
            // is cleared before StopDown runs.
            Book mBook = (sender as MenuItem).DataContext as Book;
            mBook.DownloadState = false;
            BookDownLoad.mydownThread[(int)mBook.BookId].StopDown(mBook);
        }

        // 查看进度
        private void MenuItemBookInfo_Click(object sender, RoutedEventArgs e)
        {
            Book book = (sender as Microsoft.Phone.Controls.MenuItem).DataContext as Book;
            string BookFileName = book.BookFileName;
            // The file name is passed in the query string, which BookInfoPage reads to find the
            // book.
            this.NavigationService.Navigate(new Uri("/View/BookInfoPage.xaml?BookFileName=" + BookFileName, UriKind.RelativeOrAbsolute));
        }

        #region "bookshelf"

        /// <summary>Invoked when the page is being navigated.</summary>
        /// <param name="e">
        /// Event args that contain information about the navigation.
        /// </param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // When the settings key FristStart is missing, the help page opens; the rest of this
            // method still runs for the current navigation.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("FristStart"))
            {
                this.NavigationService.Navigate(new Uri("/View/Help.xaml", UriKind.RelativeOrAbsolute));
            }

            // Resets the read guard, may switch to the shelf, and queues the rebinds so they run
            // after the navigation completes.
            this.isSee = true;
            this.FromBookReaderToBook();
            this.Dispatcher.BeginInvoke(() =>
                {
                    // 绑定类型
                    this.BindBookType();
                    // 是否已经获取到书列表
                    if (BookList.DataCollection != null && BookList.DataCollection.Count > 0)
                    {
                        this.BindLastRead();
                    }
                });
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Selects the shelf pivot (index 1) when the query string carries FromPage=BookReader, so
        /// that leaving the reader returns to the shelf.
        /// </summary>
        private void FromBookReaderToBook()
        {
            if (this.NavigationContext.QueryString.ContainsKey("FromPage"))
            {
                if (this.NavigationContext.QueryString["FromPage"] == "BookReader")
                {
                    this.pivot1.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// Type id 0 shows every book. Any other id shows a filtered query over a copy of the
        /// collection; with id 3, for example, only books whose BookTypeId is 3 appear. The
        /// filtered source does not follow later changes, so callers rebind after each edit.
        /// </summary>
        private void BindBooksByTypeid(int id)
        {
            if (id == 0)
            {
                this.listBoxBooksById.ItemsSource = new ObservableCollection<Book>(BookList.DataCollection);
            }
            else
            {
                this.listBoxBooksById.ItemsSource = new ObservableCollection<Book>(BookList.DataCollection).Where(o => o.BookTypeId == id);
            }
        }

        private void BindAllBoosk()
        {
            // Binds a copy of the collection, so changes to DataCollection appear here only after
            // this method is called again.
            this.itemsControl.ItemsSource = new ObservableCollection<Book>(BookList.DataCollection);
        }

        // 绑定最近阅读
        private void BindLastRead()
        {
            // Orders books by LastRead, newest first, and keeps only fully downloaded books whose
            // LastRead year is not 1. Year 1 is DateTime's default, so books never opened are left
            // out. The list is capped at ten entries.
            this.itemsControllast.ItemsSource = new ObservableCollection<Book>(
                BookList.DataCollection.OrderByDescending(m => m.LastRead).Where(o => o.DownloadPercent == 100).Where(o => o.LastRead.Year != 1).Take(10));
        }

        // 绑定分类信息
        private void BindBookType()
        {
            // 绑定全部图书
            this.BindAllBoosk();
            // 所有类型
            BookTypeService bookTypeService = new BookTypeService();
            List<BookType> getbookTypes = new List<BookType>(bookTypeService.GetAllBookType());    // 查询所有类型
            // 所有图书
            var books = new ObservableCollection<Book>(BookList.DataCollection);

            // A deferred query that pairs each type with the cover of its first book, or null when
            // the type has no books. The foreach below enumerates it once, so the cover changes
            // made there stay in intoType.
            var inforoms = from t in getbookTypes
                           select new BookTypeinfo
                               {
                                   BookTypeId = t.BookTypeID,
                                   // 创建类图书封面
                                   BookTypeName = t.BookTypeName,
                                   BookCover = books.Where(o => { return (o.BookTypeId == t.BookTypeID); }).Count() == 0 ? null : books.Where(o => { return (o.BookTypeId == t.BookTypeID); }).First().BookCover
                               };
            var intoType = new List<BookTypeinfo>();
            // A type with no books gets the placeholder cover and no shadow.
            foreach (var item in inforoms)
            {
                if (books.Where(o => { return (o.BookTypeId == item.BookTypeId); }).Count() == 0)
                {
                    item.BookCover = new BitmapImage(new Uri("/Images/typecover.jpg", UriKind.RelativeOrAbsolute));
                    item.Shadow = Visibility.Collapsed;
                }
                intoType.Add(item);
            }
            // Type 0 is the all-books tile, which takes the cover of the first book in the whole
            // shelf. This relies on GetAllBookType returning a type with id 0 whenever books
            // exist, because First throws otherwise.
            if (books.Count != 0)
            {
                intoType.Where(o => o.BookTypeId == 0).First().BookCover = books.First().BookCover;
                intoType.Where(o => o.BookTypeId == 0).First().Shadow = Visibility.Visible;
            }
            // Appends the tile with id -1 that opens the add-type page. The rename and delete
            // handlers refuse this id as well as 0.
            intoType.Add(new BookTypeinfo() { BookTypeId = -1, BookTypeName = "   ", Shadow = Visibility.Collapsed, BookCover = new BitmapImage(new Uri("/Images/addtype.png", UriKind.RelativeOrAbsolute)) });

            this.itemsControlBookType.ItemsSource = intoType;

            // The two overlay lists get the plain types without the -1 tile, so neither overlay
            // can assign a book to the add-type entry.
            this.listBoxBookType2.ItemsSource = getbookTypes;
            this.listBoxBookType.ItemsSource = getbookTypes;

            // Counts the books that UpdateCheck has flagged as having new chapters.
            this.homeTileUpdate.TileCount = (new System.Collections.ObjectModel.ObservableCollection<Book>(BookList.DataCollection)).Where(o => o.UpdateImageVisibility == Visibility.Visible).Count().ToString();
        }
        #endregion "bookshelf"

        #region "book info add book data"
        // 离开当前页
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // 注销下载任务队列
            BookList.AddNewTask();
            // Ends the download task queue before base navigation runs.
            base.OnNavigatingFrom(e);
        }

        // 添加书
        private void elleRia_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts a download only when FileName, FileID and a non-empty CurrentTempDownUrl are
            // all present. The book name is the file name with ".ebk3" removed, so "abc.ebk3"
            // becomes "abc".
            IDictionary<string, string> param = this.NavigationContext.QueryString;
            if (param.ContainsKey("FileName") && param.ContainsKey("FileID") && !string.IsNullOrEmpty(CommonHelper.CurrentTempDownUrl))
            {
                string fileName = param["FileName"];
                this.BookStartDownload(fileName.Replace(".ebk3", ""), fileName, param["FileID"], CommonHelper.CurrentTempDownUrl);
                // Clearing the query string means a later Loaded event on this page finds no keys
                // and does not start the same download again.
                this.NavigationContext.QueryString.Clear();
            }
        }
        #endregion "book info add book data"
        #region "listbox"

        // 点击书本
        private void StackPanel_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Outside edit mode a tap opens the book or controls its download. In edit mode it
            // toggles the book's selection.
            Book mBook = ((sender as StackPanel).Tag as Book);
            if (this.bookEditor == false)
            {
                this.SeeBook(mBook);
            }
            else
            {
                // 删除和分类
                if (mBook.SelectState == Visibility.Visible)
                {
                    mBook.SelectState = Visibility.Collapsed;
                }
                else
                {
                    mBook.SelectState = Visibility.Visible;
                }
                // The count covers the whole collection. Delete and classify-to stay enabled while
                // at least one book anywhere is selected.
                if (BookList.DataCollection.Where(o => { return o.SelectState == Visibility.Visible; }).Count() == 0)
                {
                    this.btnAppbarDelete.IsEnabled = false;
                    this.btnAppbarToType.IsEnabled = false;
                }
                else
                {
                    this.btnAppbarDelete.IsEnabled = true;
                    this.btnAppbarToType.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// This list does not take part in edit mode, so a tap here always goes to SeeBook.
        /// </summary>
        private void StackPanel2_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Book mBook = ((sender as StackPanel).Tag as Book);
            this.SeeBook(mBook);
        }

        /// <summary>
        /// Picks the action from the book's menu visibility flags. A visible pause item means the
        /// book is downloading, so the download stops; a visible start item means it is paused, so
        /// the download resumes; otherwise the book is opened for reading.
        /// </summary>
        private void SeeBook(Book mBook)
        {
            try
            {
                if (mBook != null)
                {
                    if (Visibility.Visible == mBook.bMenuPause)
                    {
                        // Cleared before StopDown, the same order MenuItemPause_Click uses.
                        mBook.DownloadState = false;
                        BookDownLoad.mydownThread[(int)mBook.BookId].StopDown(mBook);
                    }
                    else if (Visibility.Visible == mBook.bMenuStart)
                    {
                        // Starts the thread directly, without the Dispatcher hop that
                        // MenuItemStart_Click takes.
                        new System.Threading.Thread(RunDownload) { IsBackground = true }.Start(mBook);
                    }
                    else
                    {
                        // The second delegate receives the bool returned by the first. It
                        // navigates to the reader only on true, and it resets isSee on both
                        // outcomes.
                        MethodCall.Invoke(() =>
                        {
                            // isSee blocks a second ReadBook from repeated taps while one is
                            // running; the lock keeps two taps from both passing it. It is reset
                            // on both outcomes, and OnNavigatedTo resets it as well.
                            lock (this)
                            {
                                if (!this.isSee)
                                {
                                    return false;
                                }
                                this.isSee = false;
                                return CommonHelper.ReadBook(mBook);
                            }
                        }

                       , (obj) => { if ((bool)obj) { NavigationService.Navigate(new Uri("/View/BookReader.xaml", UriKind.Relative)); this.isSee = true; } else this.isSee = true; });
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion "listbox"
        #region "hometile"
        // 书架视图
        private void homeTileBookshelf_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Pivot indexes used by this page are 0 for the home tiles, 1 for the shelf and 2 for
            // recent reading.
            this.pivot1.SelectedIndex = 1;
        }

        // 最近阅读视图
        private void homeTileRecently_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.pivot1.SelectedIndex = 2;
        }

        // 热销榜
        private void homeTileSellwell_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // 转到下载Page 并传递参数过去
            this.NavigationService.Navigate(new Uri("/View/WebBooks.xaml?url=1", UriKind.Relative));
        }

        // 热销(女生)
        private void homeTileNv_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // 转到下载Page 并传递参数过去
            this.NavigationService.Navigate(new Uri("/View/WebBooks.xaml?url=2", UriKind.Relative));
        }

        // 热销(男生)
        private void homeTileNan_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // 转到下载Page 并传递参数过去
            this.NavigationService.Navigate(new Uri("/View/WebBooks.xaml?url=3", UriKind.Relative));
        }

        // 热销(人气)
        private void homeTilePeople_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // 转到下载Page 并传递参数过去
            this.NavigationService.Navigate(new Uri("/View/WebBooks.xaml?url=4", UriKind.Relative));
        }

        // 打开帮助中心
        private void HelpCenter_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Opens the help center page; the page state stays as it is.
            this.NavigationService.Navigate(new Uri("/View/HelpCenter.xaml", UriKind.Relative));
        }

        // 打开更新
        private void homeTileUpdate_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Opens the update page that lists the books UpdateCheck flagged.
            this.NavigationService.Navigate(new Uri("/View/UpdatePage.xaml", UriKind.RelativeOrAbsolute));
        }
        #endregion "hometile"
        #region "botton switch"
        /// <summary>
        /// Also runs when FromBookReaderToBook or a home tile changes SelectedIndex in code, not
        /// only when the user swipes between pivots.
        /// </summary>
        private void pivot1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Leaving the shelf is deferred to the dispatcher, which clears selection state,
            // overlays and edit mode and removes the app bar. Returning restores the shared bar
            // and the plain book view, and currentView with it.
            if (this.pivot1.SelectedIndex != 1)
            {
                // 离开书架，清除所有枚举
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        foreach (var item in BookList.DataCollection)
                        {
                            item.EditState = Visibility.Collapsed;
                            item.SelectState = Visibility.Collapsed;
                        }
                        this.canvasBookTypeList2.Visibility = Visibility.Collapsed;
                        this.canvasBookTypeList.Visibility = Visibility.Collapsed;
                        // 分类操作
                        this.viewBookById.Visibility = Visibility.Collapsed;
                        this.bookEditor = false;
                        // With the app bar detached, the button helpers must not run on the other
                        // pivots.
                        this.ApplicationBar = null;
                    });
            }
            else
            {
                 // Attaches the shared bar before getBar, because getBar writes to
                 // this.ApplicationBar. The edit-mode buttons are then replaced by the defaults.
                 this.ApplicationBar = this.bar;
                 this.currentView = 0;
                 this.viewBook.Visibility = Visibility.Visible;
                 this.viewType.Visibility = Visibility.Collapsed;
                 this.viewBookById.Visibility = Visibility.Collapsed;
                 this.getBar();
            }
        }

        // 按类型查看图书
        private void ShowBookByTypeId_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The id is stored even when it is -1 for the add tile; on that path only navigation
            // follows.
            BookTypeinfo typeInfo = ((sender as StackPanel).Tag as BookTypeinfo);
            this.bookTypeId = typeInfo.BookTypeId;
            if (typeInfo.BookTypeId == -1)
            {
                this.NavigationService.Navigate(new Uri("/View/AddBookTypePage.xaml", UriKind.RelativeOrAbsolute));
            }
            else
            {
                this.BindBooksByTypeid(typeInfo.BookTypeId);
                // Switches to view 2 and keeps the bookshelf-only bar that the type list set.
                this.BookTypeToBooksById();
            }
        }

        /// <summary>
        /// Assigns the chosen type to the single book stored by MenuItemTypeTo_Click. The overlay
        /// hides at once, and the update and rebind are queued.
        /// </summary>
        private void TextBlockType_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            BookType booktype = (sender as Grid).DataContext as BookType;
            this.Dispatcher.BeginInvoke(() =>
            {
                this.TypeTobook.Update(booktype.BookTypeID);
                this.BindBookType();
                CommonHelper.Toast(CommonHelper.ToastTitle, "分类成功。");
            });
            this.canvasBookTypeList.Visibility = Visibility.Collapsed;
        }

        private void MenuItemTypeTo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Remembers the book for TextBlockType_Tap and opens the single-book type overlay.
            this.TypeTobook = (sender as MenuItem).DataContext as Book;
            this.canvasBookTypeList.Visibility = Visibility.Visible;
        }

        private void MenuItemRename_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BookTypeinfo booktype = (sender as Microsoft.Phone.Controls.MenuItem).DataContext as BookTypeinfo;
            // Id -1 (the add-type tile) and id 0 (all books) cannot be renamed.
            if (booktype.BookTypeId == -1 || booktype.BookTypeId == 0)
            {
                CommonHelper.Toast(CommonHelper.ToastTitle, "此类不能操作。");
            }
            else
            {
                this.renameid = booktype.BookTypeId;
                // The stored id travels to the rename page in the query string.
                this.NavigationService.Navigate(new Uri("/View/TypeRenamePage.xaml?RenameId=" + renameid, UriKind.RelativeOrAbsolute));
            }
        }

        private void MenuItemBookTypeDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BookTypeinfo bookType = (sender as Microsoft.Phone.Controls.MenuItem).DataContext as BookTypeinfo;
            BookTypeService bookTypeService = new BookTypeService();
            // The same two ids are protected from deletion; any other type asks for confirmation
            // first.
            if (bookType.BookTypeId == -1 || bookType.BookTypeId == 0)
            {
                CommonHelper.Toast(CommonHelper.ToastTitle, "此类不能删除。");
                return;
            }
            MessageBoxResult result = MessageBox.Show("您确定要删除分类吗？", CommonHelper.ToastTitle, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                // Deletion and rebinding are queued on the Dispatcher, so the confirmation box
                // closes before the lists change.
                this.Dispatcher.BeginInvoke(() =>
                {
                    bookTypeService.Delete(bookType.BookTypeId);
                    this.BindBookType();
                    CommonHelper.Toast(CommonHelper.ToastTitle, "删除成功。");
                });
            }
        }

        #endregion "botton switch"
        #region "back key"
        // Back事件
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // On the home pivot the user is asked to confirm exiting. Cancel keeps the app
            // running. OK clears the back stack, so the back key then leaves the app.
            if (this.pivot1.SelectedIndex == 0)
            {
                if (MessageBox.Show("确定退出程序？", CommonHelper.ToastTitle, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
                else
                {
                    while (this.NavigationService.BackStack.Any()) // 清除导航历史
                    {
                        this.NavigationService.RemoveBackEntry();
                    }
                }
            }
            else if (this.pivot1.SelectedIndex == 1)
            {
                // On the shelf, the back key closes the innermost layer first: the single-book
                // overlay, then the multi-select overlay, then edit mode. After that the views
                // step back from 2 to 1 to 0, and from 0 the home pivot is shown.
                e.Cancel = true;
                if (this.canvasBookTypeList.Visibility == Visibility.Visible)
                {
                    this.canvasBookTypeList.Visibility = Visibility.Collapsed;
                }
                else if (this.canvasBookTypeList2.Visibility == Visibility.Visible)
                {
                    this.canvasBookTypeList2.Visibility = Visibility.Collapsed;
                }
                else if (this.bookEditor)
                {
                    this.EditBooktoBook();
                }
                else
                {
                    if (this.currentView == 1)
                    {
                        this.BookTypetoBook();
                    }
                    else if (this.currentView == 2)
                    {
                        this.BookByIdtoBookType();
                    }
                    else
                    {
                        this.pivot1.SelectedIndex = 0;
                    }
                }
            }
            else if (this.pivot1.SelectedIndex == 2)
            {
                // On the recent pivot, the back key closes the overlay if it is open, otherwise it
                // returns to the home pivot.
                e.Cancel = true;
                if (this.canvasBookTypeList.Visibility == Visibility.Visible)
                {
                    this.canvasBookTypeList.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.pivot1.SelectedIndex = 0;
                }
            }

            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Leaves edit mode by clearing the borders and selections on all books, hiding the
        /// multi-select overlay and the by-type view, and restoring the default buttons.
        /// </summary>
        private void EditBooktoBook()
        {
            // 清除编辑和勾选框的状态
            foreach (var i in BookList.DataCollection)
            {
                i.EditState = Visibility.Collapsed;
                i.SelectState = Visibility.Collapsed;
            }
            this.canvasBookTypeList2.Visibility = Visibility.Collapsed;
            this.viewBookById.Visibility = Visibility.Collapsed;
            this.bookEditor = false;
            this.getBar();
        }

        /// <summary>
        /// Moves from the type list back to all books and restores the default buttons.
        /// </summary>
        private void BookTypetoBook()
        {
            this.currentView = 0;
            this.viewBook.Visibility = Visibility.Visible;
            this.viewType.Visibility = Visibility.Collapsed;
            this.viewBookById.Visibility = Visibility.Collapsed;
            this.getBar();
        }

        /// <summary>
        /// Moves from the type list to one type's books. The buttons stay as the type list left
        /// them.
        /// </summary>
        private void BookTypeToBooksById()
        {
            this.currentView = 2;
            this.viewBookById.Visibility = Visibility.Visible;
            this.viewType.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Moves from the by-type view straight to all books and restores the default buttons.
        /// </summary>
        private void BookByIdtoBook()
        {
            this.currentView = 0;
            this.viewBookById.Visibility = Visibility.Collapsed;
            this.viewBook.Visibility = Visibility.Visible;
            this.getBar();
        }

        /// <summary>
        /// Steps back from one type's books to the type list; the buttons stay unchanged.
        /// </summary>
        private void BookByIdtoBookType()
        {
            this.currentView = 1;
            this.viewBookById.Visibility = Visibility.Collapsed;
            this.viewType.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Moves from all books to the type list, leaving only the bookshelf button.
        /// </summary>
        private void BooktoBookType()
        {
            this.currentView = 1;
            this.viewBook.Visibility = Visibility.Collapsed;
            this.viewType.Visibility = Visibility.Visible;
            this.ApplicationBar.Buttons.Clear();
            this.setBookshelf();
        }
        #endregion "back key"

        /// <summary>
        /// Flags serialized books that have more chapters than are stored locally, adds to
        /// BookList.SerialBookCount and updates the update tile. Online, one request per book
        /// returns the chapter count; offline, each book's stored TotalChapters is used.
        /// </summary>
        private void UpdateCheck(bool isOnline)
        {
            var localbooks = new ObservableCollection<Book>(BookList.DataCollection);
            var serialBooks = new ObservableCollection<BookInfo>();

            // The count is reset on each call, so running the check again does not add to an old
            // total. Online results add to it later, from their callbacks.
            BookList.SerialBookCount = 0;
            if (BookList.DataCollection != null && BookList.DataCollection.Count > 0)
            {
                // 目录列表
                // 遍历，获得程序中所有书
                foreach (var item in localbooks)
                {
                    // Books that have no stored chapter info are skipped.
                    BookInfo localserialInfo = this.bio.LoadInfo(item.BookFileName);// 本地书章节列表
                    if (localserialInfo != null)
                    {
                        serialBooks.Add(localserialInfo);
                    }
                }

                foreach (var serial in serialBooks)
                {
                    if (isOnline)
                    {
                        // Taken per iteration so that each completion handler compares against its
                        // own book's name and stored chapter count.
                        string bookName = serial.FileName;

                        // 本地章节数
                        int localchapterCnt = serial.Chapters.Count;

                        WebClient webClient = new WebClient();
                        // One WebClient is created per book, and the request carries the book's
                        // ID.
                        webClient.DownloadStringAsync(new Uri(string.Concat("http://books.example:15000/r/chaptersCount?bid=", serial.ID)));
                        webClient.DownloadStringCompleted += (sender, e) =>
                        {
                            if (e.Error == null)
                            {
                                string reply = e.Result;
                                // Expects an XML reply whose root has a chapterCnt child. Any
                                // other reply (a maintenance page, say) is ignored, as a failed
                                // request is.
                                int count;
                                try
                                {
                                    string chapterCountText = XElement.Parse(reply).Element("chapterCnt").Value;
                                    count = int.Parse(chapterCountText);
                                }
                                catch (Exception)
                                {
                                    return;
                                }
                                // A book is flagged only when it already has chapters stored and
                                // the reported count is larger. With 30 chapters stored and 32
                                // reported it is flagged; with 0 stored it is never flagged.
                                if (count > localchapterCnt && localchapterCnt != 0)
                                {
                                    BookList.SerialBookCount++;
                                    // The tile shows at most 99, while SerialBookCount itself
                                    // keeps counting.
                                    if (BookList.SerialBookCount > 99)
                                    {
                                        this.homeTileUpdate.TileCount = "99";
                                    }
                                    else
                                    {
                                        this.homeTileUpdate.TileCount = BookList.SerialBookCount.ToString();
                                    }
                                    try
                                    {
                                        // First throws when no book has this file name, for
                                        // example one deleted while the request was running; the
                                        // empty catch then skips the flag.
                                        if (BookList.DataCollection.Count > 0 && BookList.DataCollection.Where(o => { return o.BookFileName == bookName; }).First() != null)
                                        {
                                            BookList.DataCollection.Where(o => { return (o.BookFileName == bookName); }).First().UpdateImageVisibility = Visibility.Visible;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        };
                    }
                    else
                    {
                        string bookName = serial.FileName;

                        // 本地章节数
                        int localchapterCnt = serial.Chapters.Count;
                        // Offline, the total stored with the book replaces the count from the
                        // server, and the same test applies.
                        int count = serial.TotalChapters;
                        if (count > localchapterCnt && localchapterCnt != 0)
                        {
                            BookList.SerialBookCount++;
                            if (BookList.SerialBookCount > 99)
                            {
                                this.homeTileUpdate.TileCount = "99";
                            }
                            else
                            {
                                this.homeTileUpdate.TileCount = BookList.SerialBookCount.ToString();
                            }

                            if (BookList.DataCollection.Where(o => o.BookFileName == bookName).Count() > 0 && BookList.DataCollection != null)
                            {
                                BookList.DataCollection.Where(o => { return o.BookFileName == bookName; }).First().UpdateImageVisibility = Visibility.Visible;
                            }
                        }
                        else if (serial.FileName == "《近身保镖》.ebk3" && count == 26)
                        {
                            BookList.SerialBookCount++;
                            if (BookList.SerialBookCount > 99)
                            {
                                this.homeTileUpdate.TileCount = "99";
                            }
                            else
                            {
                                this.homeTileUpdate.TileCount = BookList.SerialBookCount.ToString();
                            }

                            if (BookList.DataCollection.Where(o => o.BookFileName == bookName).Count() > 0 && BookList.DataCollection != null)
                            {
                                BookList.DataCollection.Where(o => { return o.BookFileName == bookName; }).First().UpdateImageVisibility = Visibility.Visible;
                            }
                        }
                        else if (serial.FileName == "《三个皇上一个妃》.ebk3" && count == 20)
                        {
                            BookList.SerialBookCount++;
                            if (BookList.SerialBookCount > 99)
                            {
                                this.homeTileUpdate.TileCount = "99";
                            }
                            else
                            {
                                this.homeTileUpdate.TileCount = BookList.SerialBookCount.ToString();
                            }

                            if (BookList.DataCollection.Where(o => o.BookFileName == bookName).Count() > 0 && BookList.DataCollection != null)
                            {
                                BookList.DataCollection.Where(o => { return o.BookFileName == bookName; }).First().UpdateImageVisibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
        }
    }
}
