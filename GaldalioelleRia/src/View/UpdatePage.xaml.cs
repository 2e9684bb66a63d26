/*
 * Shows the books on the shelf that carry an update marker, and opens one in the reader when it is
 * tapped. The app bar button starts a check for all books that have stored book info. For each of
 * these books, the check asks a server for the chapter count and compares it with the local
 * chapter count. Books with more remote chapters are marked, and when the last response arrives a
 * toast reports the result and the list is rebound to the marked books.
 */
using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Galdalio.elleRia.BookView;
using System.Collections.ObjectModel;
using System.Net;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using System.Net.NetworkInformation;

namespace Galdalio.elleRia.View
{
    public partial class UpdatePage : PhoneApplicationPage
    {
        public UpdatePage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Gate for opening a book: set to false when a read starts, and back to true when the read
        /// fails or the page is navigated to again.
        /// </summary>
        bool isSee = true;
        /// <summary>
        /// 一系列初始化动作
        /// </summary>
        /// <param name="e">导航事件参数</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Reopens the gate on return from the reader, because a successful open leaves it
            // false.
            isSee = true;
            if (BookList.DataCollection != null && BookList.DataCollection.Count > 0)
            {
                // The filter runs over the books field, which was copied from
                // BookList.DataCollection when the page was built. Where is lazy, so the list is
                // evaluated when the control enumerates it.
                this.itemsControl.ItemsSource = books.Where(o => o.UpdateImageVisibility == Visibility.Visible);
            }
            base.OnNavigatedTo(e);
        }
        private void StackPanel_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The Book is carried in the tapped panel's Tag. A Tag that is not a Book becomes null
            // here, and SeeBook sends null to the debugger branch.
            Book mBook = (sender as StackPanel).Tag as Book;
            SeeBook(mBook);
        }
        private void SeeBook(Book mBook)
        {
            try
            {
                if (mBook != null)
                {
                    // The second delegate casts obj to bool, so it expects the first delegate's
                    // ReadBook result.
                    MethodCall.Invoke(() =>
                    {
                        // isSee blocks a second open while one is in progress, so repeated taps do
                        // not start several reads; the lock keeps two taps from both passing it.
                        lock (this.books)
                        {
                            if (!isSee)
                                return false;
                            this.isSee = false;
                            return CommonHelper.ReadBook(mBook);
                        }
                    }, (obj) =>
                    {
                        // On success the page navigates to the reader and isSee stays false until
                        // OnNavigatedTo resets it.
                        if ((bool)obj)
                        {
                            this.NavigationService.Navigate(new Uri("/View/BookReader.xaml", UriKind.Relative));
                        }
                        else
                        {
                            // The read failed, so the gate is reopened and another tap can try
                            // again.
                            isSee = true;
                        }
                    });
                }
                else
                {
                    // A null book only breaks when a debugger is attached; otherwise nothing
                    // happens.
                    System.Diagnostics.Debugger.Break();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }

        private void appbarupdateall_Click(object sender, EventArgs e)
        {
            // Connectivity is checked before the shelf, so with no network the empty-shelf toast
            // is never shown.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                if (BookList.DataCollection != null && BookList.DataCollection.Count > 0)
                {
                    UpdateCheck(true);
                }
                else
                {
                    CommonHelper.Toast(CommonHelper.ToastTitle, "书架暂无书本。");
                }
            }
            else
            {
                CommonHelper.Toast(CommonHelper.ToastTitle, "请检查你的网络是否连接。");
            }

        }
        /// <summary>
        /// Loads each book's stored info by book name for the update check.
        /// </summary>
        BookInfoOpera bio = new BookInfoOpera();
        /// <summary>
        /// Copy of the shelf taken at construction; it is also the lock object in SeeBook.
        /// </summary>
        ObservableCollection<Book> books = new ObservableCollection<Book>(BookList.DataCollection);
        private void UpdateCheck(bool isOnline)
        {
            // Every path that ends the check hides this indicator by passing false.
            CommonHelper.Loading(this, "正在检查中...", true);
            // This local copy shadows the field, so each check works on the shelf as it is now.
            ObservableCollection<Book> books = new ObservableCollection<Book>(BookList.DataCollection);
            ObservableCollection<BookInfo> bookInfos = new ObservableCollection<BookInfo>();
            if (BookList.DataCollection != null && BookList.DataCollection.Count > 0)
            {
                #region 获取Info
                // A book is skipped when LoadInfo returns null for it, so only books with stored
                // info are queried.
                foreach (Book o in books)
                {
                    BookInfo book_Info = bio.LoadInfo(o.BookName);
                    if (book_Info != null)
                    {
                        bookInfos.Add(book_Info);
                    }
                }
                #endregion
                // With no book info no request is sent, so the check ends here.
                if (bookInfos.Count == 0)
                {
                    CommonHelper.Toast(CommonHelper.ToastTitle, "没有需要更新的书。");
                    CommonHelper.Loading(this, "正在检查中...", false);
                }
                // Both counters are captured by every response handler. i counts finished
                // responses and UpdateCount counts marked books.
                int i = 0;
                int UpdateCount = 0;
                foreach (BookInfo book_Info in bookInfos)
                {
                    string bookName = book_Info.FileName;
                    // The name and local count are captured per iteration, so each handler
                    // compares against its own book.
                    int localchapterCnt = book_Info.Chapters.Count;
                    WebClient web = new WebClient();
                    // Sends one request per book, with the book's ID as the bid query value.
                    web.DownloadStringAsync(new Uri("http://mobi.bookstore.example:15000/r/chaptersCount?bid=" + book_Info.ID));
                    web.DownloadStringCompleted += (sender, e) =>
                    {
                        i++;
                        try
                        {
                            if (e.Error == null)
                            {
                                // The response must be XML with a chapterCnt child. A parse
                                // failure or a missing element throws, and the catch shows the
                                // network-error toast.
                                int chapterCnt = int.Parse(XElement.Parse(e.Result).Element("chapterCnt").Value);
                                // Example: a local count of 120 and a remote count of 125 marks
                                // the book. A local count of 0 never marks it.
                                if (chapterCnt > localchapterCnt && localchapterCnt != 0)
                                {
                                    // The shelf entry is matched by BookFileName against the
                                    // info's FileName. A book that has left the shelf is neither
                                    // marked nor counted.
                                    if (BookList.DataCollection.Count > 0 && BookList.DataCollection != null &&
                                        BookList.DataCollection.Where(o => o.BookFileName == bookName).FirstOrDefault() != null)
                                    {
                                        UpdateCount++;
                                        Book book = BookList.DataCollection.Where(o => o.BookFileName == bookName).First();
                                        book.UpdateImageVisibility = Visibility.Visible;
                                    }
                                }
                            }
                            else
                            {
                                CommonHelper.Toast(CommonHelper.ToastTitle, "网络错误。");
                                CommonHelper.Loading(this, "正在检查中...", false);
                            }
                        }
                        catch (Exception)
                        {
                            CommonHelper.Toast(CommonHelper.ToastTitle, "网络错误。");
                            CommonHelper.Loading(this, "正在检查中...", false);
                        }

                        finally
                        {
                            // The summary runs once i reaches the number of loaded infos. i
                            // rises for every response, failed ones included, and all handlers
                            // share i and UpdateCount.
                            if (i == bookInfos.Count)
                            {
                                if (UpdateCount != 0)
                                {
                                    CommonHelper.Toast(CommonHelper.ToastTitle, "更新了" + UpdateCount + "本书。");
                                    CommonHelper.Loading(this, "正在检查中...", false);
                                    // Stores the number of updated books on BookList and shows
                                    // only the marked books from the shared collection.
                                    BookList.SerialBookCount = UpdateCount;
                                    this.itemsControl.ItemsSource = BookList.DataCollection.Where(o => o.UpdateImageVisibility == Visibility.Visible);
                                }
                                else
                                {
                                    CommonHelper.Toast(CommonHelper.ToastTitle, "没有需要更新的书。");
                                    CommonHelper.Loading(this, "正在检查中...", false);
                                }
                            }
                        }

                    };

                }
            }
        }
    }
}
