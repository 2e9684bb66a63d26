/*
 * A search page over books whose download is complete. The constructor snapshots every book in
 * BookList.DataCollection that is at 100 percent, and each keystroke filters that snapshot by an
 * ordinal, case-sensitive substring match on the book name. Tapping a result opens the book on a
 * worker thread through MethodCall.Invoke, and when reading succeeds the page navigates to the
 * reader. The isSee flag lets only one open start at a time; it is set back to true on every
 * navigation to this page and on a false result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;
using System.Windows.Navigation;

namespace Galdalio.elleRia.View
{
    using Galdalio.elleRia.BookView;
    public partial class SearchBook : PhoneApplicationPage
    {
        /// <summary>
        /// True when a tap may start opening a book. The worker clears it under the books lock, and
        /// the callback or OnNavigatedTo sets it back.
        /// </summary>
        private bool isSee;
        private ObservableCollection<Book> books;

        // 构造函数
        public SearchBook()
        {
            isSee = true;
            var coll = BookView.BookList.DataCollection;
            // The snapshot is taken once per page instance, so books that finish downloading later
            // appear only on a newly built page.
            books = new ObservableCollection<Book>(coll.Where(o => o.DownloadPercent == 100));
            InitializeComponent();
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            isSee = true;
            if (BookView.BookList.DataCollection != null && BookView.BookList.DataCollection.Count > 0)
            {
            // Where is lazy, so the filter reads the text box each time the items control
            // enumerates it. An empty keyword matches every name.
            this.itemsControl.ItemsSource = books.Where(o => o.BookName.Contains(this.textBoxKeyWord.Text));
            }
            base.OnNavigatedTo(e);
        }


        /// <summary>
        /// 图书点击事件
        /// </summary>
        private void StackPanel_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The StackPanel's Tag carries the item's Book, and a Tag of any other type makes this
            // cast throw.
            Book mBook = (Book)((sender as StackPanel).Tag);
            SeeBook(mBook);
        }
        private void textBoxKeyWord_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (books != null)
            {
                var matches = books.Where(o => o.BookName.Contains(this.textBoxKeyWord.Text));
                // Count() runs the filter once, and the items control runs it again when it
                // enumerates matches.
                if (matches.Count() != 0)
                {
                    this.textBlock2.Text = "";
                }
                else
                {
                    this.textBlock2.Text = "未搜到您要的书。";
                }
                this.itemsControl.ItemsSource = matches;
            }
        }
        //查看图书
        private void SeeBook(Book mBook)
        {
            try
            {
                if (mBook != null)
                {
                    // Reading the book runs off the UI thread; isSee is checked and cleared there
                    // under a lock, so a tap while another open is in progress returns false.
                    Func<Object> func = () =>
                    {
                        lock (this.books)
                        {
                            if (!this.isSee)
                            {
                                return false;
                            }
                            else
                            {
                                this.isSee = false;
                                bool success = CommonHelper.ReadBook(mBook);
                                return success;
                            }
                        }
                    };
                    Action<Object> callback = (obj) =>
                    {
                        // The callback runs on the UI dispatcher, so navigating here is allowed.
                        // Any false result, whether from a failed read, a busy flag or an
                        // exception that MethodCall turned into false, sets isSee back to true.
                        if ((bool)obj)
                        {
                            this.NavigationService.Navigate(new Uri("/View/BookReader.xaml?FromPage=SearchPage", UriKind.Relative));
                        }
                        else
                        {
                            this.isSee = true;
                        }
                    };
                    MethodCall.Invoke(func, callback);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void textBoxKeyWord_GotFocus(object sender, RoutedEventArgs e)
        {
            ImageBrush ib = new ImageBrush();
            ib.ImageSource = new BitmapImage(new Uri("/Images/textboxborder.png", UriKind.Relative));
            this.textBoxKeyWord.Background = ib;
            this.textBoxKeyWord.BorderBrush = null;
        }


    }
}
