/*
 * Fills a book-details page for the file named by the BookFileName query parameter, choosing the
 * path by the text after the last dot. For an ebk3 file, the header is read for author and
 * publisher, and the cover is looked up as the name plus ".jpg". A txt file gets placeholder
 * fields and the default cover. Both paths show the name cut to 14 characters, the file size from
 * isolated storage, and the last-read time from BookInfoOpera. Any other extension shows only a
 * toast.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
namespace Galdalio.elleRia.View
{
    using Galdalio.elleRia.BookView;
    using Galdalio.elleRia.EBK3;
    public partial class BookInfoPage : PhoneApplicationPage
    {
        // 构造函数
        public BookInfoPage()
        {
            
            InitializeComponent();
        }
        
        EBK3HeadInfoModel headInfo = null;

        BookInfoOpera bio = new BookInfoOpera();
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The indexer throws if BookFileName is missing from the query. With no dot,
            // LastIndexOf gives -1, so the whole lowercased name becomes the type. For example,
            // "Book.EBK3" gives "ebk3".
            string BookFileName = NavigationContext.QueryString["BookFileName"];
            string type = BookFileName.Substring(BookFileName.LastIndexOf(".") + 1).ToLower();
            switch (type)
            { 
                case "ebk3":
                    this.GetEBK(BookFileName);
                    break;
                case "txt":
                    this.GetTxT(BookFileName);
                    break;
                default:
                 { 
                    CommonHelper.Toast(CommonHelper.ToastTitle, "文件名字为#号的识别不出来。");
                 }
                 break;
            }
            base.OnNavigatedTo(e);
        }

        private void GetTxT(string BookFileName)
        { 
            // GetTxT is reached only for a txt extension, so a dot exists here and LastIndexOf is
            // not -1.
            string bookName=BookFileName.Substring(0, BookFileName.LastIndexOf("."));
            // Names of 14 or more characters are cut to their first 14 plus "...". A 20-character
            // name shows 14 characters and the dots, while a 13-character name shows whole.
            this.textBlockBookName.Text = ((bookName.Length < 14) ? bookName : (bookName.Substring(0, 14) + "..."));

            this.txtBookName.Text = "书名：" + ((bookName.Length < 14) ? bookName : (bookName.Substring(0, 14) + "..."));
            this.txtBookAuthor.Text = "作者：" + "未知";
            this.txtBookPublishers.Text = "出版商：" + "未知";
            this.txtBookPublicationDate.Text = "出版日期：" + "未知";
            this.txtBookISBN.Text = "ISBN：" + "未知";
            this.txtBookFormat.Text = "格式：" + "txt";
            this.txtBookCoding.Text = "编码：" + "未知";
            long size = IsolatedStorageHelper.GetFileSize(BookFileName);
            // A size of -1 is treated as unknown. Otherwise, sizes under 1024 bytes show in bytes
            // and larger ones in whole kilobytes by integer division: 500 gives "500B" and 2560
            // gives "2KB".
            if (size != -1)
            {
                this.txtBookSize.Text = "文件大小：" + ((size/1024==0)?(size.ToString()+"B"):((size/1024).ToString()+"KB"));
            }
            else
            {
                this.txtBookSize.Text = "文件大小：未识别大小。";
            }
            // The txt path looks up BookInfo by the full file name with its extension, while
            // GetEBK looks it up by the name without it.
            BookInfo bookInfo = bio.LoadInfo(BookFileName);
            // A LastRead with year 1 is DateTime's default value, and it is shown as never read.
            if (bookInfo != null)
                this.txtLastRead.Text = "最近阅读时间：" + (bookInfo.LastRead.Year==1?"您还未阅读过":bookInfo.LastRead.ToString());
            else
                this.txtLastRead.Text = "最近阅读时间：" + "未知";
            this.ImageConver.Source = new BitmapImage(new Uri("/Images/dfcover.jpg", UriKind.Relative));
        }

        private void GetEBK(string BookFileName)
        {
            Ebk3Open ebk3 = new Ebk3Open();
            // EBK3Close is called right after the header is read, so the page keeps only the
            // parsed header in headInfo, not an open book.
            headInfo = ebk3.EBKBookInfo(BookFileName);
            ebk3.EBK3Close();

            string bookname = BookFileName.Substring(0, BookFileName.LastIndexOf("."));

            this.textBlockBookName.Text = ((bookname.Length < 14) ? bookname : (bookname.Substring(0, 14) + "..."));
            this.txtBookName.Text = "书名：" + ((bookname.Length < 14) ? bookname : (bookname.Substring(0, 14) + "..."));
            // An empty author or publisher shows the 未知 placeholder. A null one is not equal to
            // "", so only the prefix is shown.
            this.txtBookAuthor.Text = headInfo.author10 == "" ? "作者：" + "未知" : "作者：" + headInfo.author10;
            this.txtBookPublishers.Text = "出版商：" + (headInfo.publisher12 == "" ? "未知" : headInfo.publisher12);
            this.txtBookPublicationDate.Text = "出版日期：" + "未知";
            this.txtBookISBN.Text = "ISBN：" + "未知";
            this.txtBookFormat.Text = "格式：" + BookFileName.Substring(BookFileName.LastIndexOf(".") + 1);
            this.txtBookCoding.Text = "编码：" + "未知";
            // Always in whole kilobytes, so files under 1024 bytes show "0KB". A download still
            // writing the file keeps it locked, and its size cannot be read.
            try
            {
                this.txtBookSize.Text = "文件大小："+(IsolatedStorageHelper.GetFileSize(BookFileName) / 1024).ToString() + "KB";
            }
            catch (Exception)
            {
                this.txtBookSize.Text = "文件大小：未识别大小。";
            }
            BookInfo bookInfo = bio.LoadInfo(bookname);
            if (bookInfo != null)
                this.txtLastRead.Text = "最近阅读时间：" + (bookInfo.LastRead.Year == 1 ? "您还未阅读过" : bookInfo.LastRead.ToString());
            else
                this.txtLastRead.Text = "最近阅读时间：" + "未知";

            // A null result, meaning no stored cover, falls back to the bundled default cover.
            BitmapImage cover = IsolatedStorageHelper.GetImage(bookname + ".jpg");
            this.ImageConver.Source = cover == null ? new BitmapImage(new Uri("/Images/dfcover.jpg", UriKind.Relative)) : cover;
        }

    }
}
