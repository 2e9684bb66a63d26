/*
 * Reading page that hosts bookViewer and four popups (font size, brightness, read style and jump),
 * which the application bar opens one at a time. Opening a popup closes the other three and calls
 * bookViewer.Forbidden(true); IsPopup and Back call Forbidden(false) once every popup is closed.
 * In the read-style popup, tapping a theme only previews it through ChangeTheme, and Judge or Back
 * later commits it with ModifyTheme. OnNavigatedTo loads the theme, brightness and eye-care timer.
 * OnNavigatedFrom cancels any download, saves or deletes the book and closes the viewer, which is
 * why returning by Back reloads it. The back key first closes any open popup and otherwise acts on
 * FromPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Linq;
using System.Threading;
using Galdalio.elleRia.BookView;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Galdalio.elleRia.View;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using Microsoft.Phone.Controls;
namespace Galdalio.elleRia.View
{
    public partial class BookReader
    {
        /// <summary>
        /// Theme chosen in the read-style popup but not yet committed; it is reset to CurrentTheme
        /// when the popup opens and replaced on each tile tap.
        /// </summary>
        Theme selectTheme;
        /// <summary>
        /// Theme in effect for the page; it is read in OnNavigatedTo and replaced only when Judge
        /// or Back commits selectTheme.
        /// </summary>
        Theme CurrentTheme;
        ThemeService ts;
        /// <summary>
        /// Page count filled by GetCurrentIndex in Jump_Click; JumpOperate uses it to turn a
        /// percentage into a page index.
        /// </summary>
        public int TotalCount = 0;
        readonly BookInfoOpera bio = new BookInfoOpera();
        /// <summary>
        /// Query-string origin that chooses the back-key behaviour; it stays null, which hits the
        /// default case, when the query has no FromPage.
        /// </summary>
        string FromPage = null;
        /// <summary>
        /// False while the "夜间模式" theme is active, which makes LightIconButton_Click return at
        /// once; it is kept in step with the enabled state of the second application bar button.
        /// </summary>
        bool Light = true;
        /// <summary>
        /// Interval of the eye-care reminder, in minutes, as used by the TimeSpan built in
        /// OnNavigatedTo.
        /// </summary>
        long ProtecteEyeTime;
        long LockScreenTime;
        DispatcherTimer ProtecteEyeTimeTimer;
        bool jumpIdle = true;
        public bool isFirst = true;
        /// <summary>
        /// True keeps the book's reading info on leaving. Declining the shelf prompt for a WebBooks
        /// book sets it false, and OnNavigatedFrom then deletes the book file instead.
        /// </summary>
        bool isSave = true;
        public BookReader()
        {

            // Publishes Tiaozhuan through CurrentBookInfo, so code elsewhere can navigate this
            // page to a relative URL.
            CurrentBookInfo.TiaoZhuan = Tiaozhuan;
            InitializeComponent();
            // Hands the Back method to the viewer. Back returns false after closing an open popup,
            // and true when none is open.
            bookViewer.Back(Back);
            ts = new ThemeService();

            // Exposes IsPopup through CurrentBookInfo. Calling it also switches
            // bookViewer.Forbidden, on or off, to match whether a popup is open.
            CurrentBookInfo.Judge = IsPopup;
        }
        public void Tiaozhuan(string url)
        {
            // The URL must be relative; an absolute string makes the Uri constructor throw with
            // UriKind.Relative.
            NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }
        private void ProtecteEyeTimeTimer_Tick(object sender, EventArgs e)
        {
            CommonHelper.Toast(CommonHelper.ToastTitle, "注意保护眼睛。");

        }



        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // When the query string lacks the key, FromPage keeps whatever value this page
            // instance already held.
            if (NavigationContext.QueryString.ContainsKey("FromPage"))
            {
                FromPage = NavigationContext.QueryString["FromPage"];
            }

            CurrentTheme = ts.GetCurrentTheme();
            // Brightness is a 0–100 percentage turned into background opacity; for example, 80
            // becomes 0.8.
            SetReaderStyle(CurrentTheme.Background, CurrentBookInfo.Brightness / 100.0);
            // The night theme disables the second application bar button and clears Light, so the
            // brightness popup cannot be opened under it.
            if (CurrentTheme.Name == "夜间模式")
            {
                ((ApplicationBarIconButton)this.ApplicationBar.Buttons[1]).IsEnabled = false;
                Light = false;
            }
            else
            {
                ((ApplicationBarIconButton)this.ApplicationBar.Buttons[1]).IsEnabled = true;
                Light = true;
            }

            ProtecteEyeTime = SetService.GetProtecteEyeTime();
            // A new timer is created on every arrival; the previous one was stopped in
            // OnNavigatedFrom. TimeSpan(0, n, 0) means n minutes, and the cast truncates any
            // fraction.
            ProtecteEyeTimeTimer = new System.Windows.Threading.DispatcherTimer();
            ProtecteEyeTimeTimer.Interval = new TimeSpan(0, (int)(ProtecteEyeTime), 0);
            ProtecteEyeTimeTimer.Start();
            ProtecteEyeTimeTimer.Tick += new EventHandler(ProtecteEyeTimeTimer_Tick);


            // OnNavigatedFrom closed the viewer, so coming back (for example from BookInfos) needs
            // ReLoad. A failure is ignored so the page still shows.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                try
                {
                    bookViewer.ReLoad();
                }
                catch (Exception)
                {


                }

            }


        }
        /// <summary>
        /// Same as the two-argument overload at full opacity.
        /// </summary>
        public void SetReaderStyle(string backgroundImg)
        {
            SetReaderStyle(backgroundImg, 1);
        }
        public void SetReaderStyle(string backgroundImg, double opacity)
        {
            // A null or empty name falls back to the yellow default background image.
            if (string.IsNullOrEmpty(backgroundImg))
            {
                backgroundImg = "/Images/Background/readback_yellow.jpg";
            }

            ImageBrush imgBrush = new ImageBrush();
            imgBrush.ImageSource = ts.GetBitmapImageByName(backgroundImg);
            imgBrush.Opacity = opacity;
            this.ContentPanel.Background = imgBrush;
        }
        /// <summary>
        /// Runs the cleanup steps in order: cancel and drop the download client, stop the timer,
        /// save CurrentBookInfo, then save reading info or delete the file. An exception skips
        /// every step after the failing one and is swallowed, but the finally block always closes
        /// the viewer.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                try
                {
                    if (CurrentBookInfo.bookinfo.Client != null)
                    {
                        CurrentBookInfo.bookinfo.Client.CancelAsync();
                        CurrentBookInfo.bookinfo.Client = null;
                    }
                    ProtecteEyeTimeTimer.Stop();
                    CurrentBookInfo.Save();

                    if (isSave)
                    {
                        bookViewer.SaveInfo();
                    }
                    else
                    {
                        ProFileHelp.deleteBook(CurrentBookInfo.bookinfo.FileName);
                    }
                }
                catch (Exception)
                {

                }
            }
            finally
            {
                bookViewer.Close();
            }


        }

        /// <summary>
        /// Commits any pending theme through Judge, which acts only if the style popup is open,
        /// then shows the font popup seeded with the current font size.
        /// </summary>
        private void FontSizeIconButton_Click(object sender, EventArgs e)
        {
            Judge();
            this.BrightRegulate.IsOpen = false;
            this.ReadStyle.IsOpen = false;
            this.Jump.IsOpen = false;
            // Leaving style mode, because the style popup is being closed.
            bookViewer.IsStyle = false;
            this.FontSize.IsOpen = true;
            this.FontSizePage.Value = CurrentBookInfo.FontSize;
            this.FontSizePage.Check(CurrentBookInfo.FontSize);
            bookViewer.Forbidden(true);

        }

        /// <summary>
        /// Does nothing under the night theme; otherwise it opens the brightness popup like the
        /// other buttons and seeds it with the stored brightness.
        /// </summary>
        private void LightIconButton_Click(object sender, EventArgs e)
        {
            if (!Light)
                return;
            Judge();
            this.FontSize.IsOpen = false;
            this.ReadStyle.IsOpen = false;
            this.Jump.IsOpen = false;
            bookViewer.IsStyle = false;
            this.BrightRegulate.IsOpen = true;
            this.BrightRegulatePage.Value = CurrentBookInfo.Brightness;
            // The popup is told whether the night theme is active through IsBlack.
            if (CurrentTheme.Name == "夜间模式")
            {
                BrightRegulatePage.IsBlack = true;
            }
            else
            {
                BrightRegulatePage.IsBlack = false;
            }

            BrightRegulatePage.Check(CurrentBookInfo.Brightness);
            bookViewer.Forbidden(true);
        }

        /// <summary>
        /// Opens the style popup without calling Judge, because this popup is the one Judge commits
        /// from. selectTheme is reset to CurrentTheme, so closing without a tap re-applies the same
        /// theme. The preview is the element ChangeTheme returns, drawn over the theme background
        /// at the current brightness.
        /// </summary>
        private void ReadStyleIconButton_Click(object sender, EventArgs e)
        {
            bookViewer.Forbidden(true);
            bookViewer.IsStyle = true;
            this.FontSize.IsOpen = false;
            this.BrightRegulate.IsOpen = false;
            this.Jump.IsOpen = false;
            this.ReadStyle.IsOpen = true;
            List<Theme> allTheme = ts.GetAllTheme();
            FrameworkElement fe = bookViewer.ChangeTheme(CurrentTheme);
            selectTheme = CurrentTheme;
            ImageBrush imgBrush = new ImageBrush();
            imgBrush.ImageSource = ts.GetBitmapImageByName(CurrentTheme.Background);
            imgBrush.Opacity = CurrentBookInfo.Brightness / 100.0;
            VisualEffect.Background = imgBrush;
            VisualEffect.Child = fe;
            // image1 marks the 左右滑动 transition, and image2 any other transition.
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                image1.Visibility = System.Windows.Visibility.Visible;
                image2.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                image2.Visibility = System.Windows.Visibility.Visible;
                image1.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Tiles are rebuilt on each opening; clearing first prevents duplicates from earlier
            // openings.
            AllTheme.Children.Clear();
            foreach (Theme item in allTheme)
            {
                Canvas canvas = new Canvas();
                canvas.Width = 130;
                canvas.Height = 144;
                canvas.Margin = new Thickness(0, 0, 2, 0);
                ImageBrush imgBrush3 = new ImageBrush();
                imgBrush3.Opacity = 1;
                // The current theme's tile uses 主题2.png and the others use 主题1.png, the same pair
                // ThemeTile_Tap swaps between.
                if (item.Name == CurrentTheme.Name)
                {
                    imgBrush3.ImageSource = ts.GetBitmapImageByName("/Images/主题2.png");

                }
                else
                {
                    imgBrush3.ImageSource = ts.GetBitmapImageByName("/Images/主题1.png");
                }
                canvas.Background = imgBrush3;
                TextBlock tb = new TextBlock();
                // Names longer than four characters are cut; for example, a six-character name
                // shows its first four characters plus "...".
                if (item.Name.Length > 4)
                {
                    tb.Text = item.Name.Substring(0, 4) + "...";
                }
                else
                {
                    tb.Text = item.Name;
                }

                tb.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                tb.Margin = new Thickness(0, 60, 0, 0);
                tb.FontSize = 25;
                tb.Height = 144;
                tb.Width = 130;
                tb.TextAlignment = TextAlignment.Center;
                canvas.Children.Add(tb);

                // The tile's Tag carries its Theme for ThemeTile_Tap to read.
                canvas.Tag = item;
                canvas.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(ThemeTile_Tap);
                AllTheme.Children.Add(canvas);
            }
        }

        /// <summary>
        /// Marks the tapped tile by giving every tile the 主题1 image and the tapped one 主题2, then
        /// rebuilds the preview as the style popup does. The theme goes to ts.SetCurrentTheme
        /// straight away, while CurrentTheme and ModifyTheme wait for Judge or Back.
        /// </summary>
        void ThemeTile_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Canvas tile = sender as Canvas;
            // A single brush is shared by all the unselected tiles.
            ImageBrush imgBrush3 = new ImageBrush();
            imgBrush3.ImageSource = ts.GetBitmapImageByName("/Images/主题1.png");
            foreach (var item in AllTheme.Children)
            {
                Canvas c = item as Canvas;
                c.Background = imgBrush3;
            }

            Theme tappedTheme = tile.Tag as Theme;
            ImageBrush imgBrush2 = new ImageBrush();
            imgBrush2.ImageSource = ts.GetBitmapImageByName("/Images/主题2.png");

            tile.Background = imgBrush2;

            FrameworkElement fe = bookViewer.ChangeTheme(tappedTheme);
            ImageBrush imgBrush = new ImageBrush();
            imgBrush.ImageSource = ts.GetBitmapImageByName(tappedTheme.Background);
            imgBrush.Opacity = CurrentBookInfo.Brightness / 100.0;
            VisualEffect.Background = imgBrush;
            VisualEffect.Child = (fe);
            if (tappedTheme.PageTransition == TransitionWay.左右滑动)
            {
                image1.Visibility = System.Windows.Visibility.Visible;
                image2.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                image2.Visibility = System.Windows.Visibility.Visible;
                image1.Visibility = System.Windows.Visibility.Collapsed;
            }

            selectTheme = tappedTheme;
            ts.SetCurrentTheme(tappedTheme);
            bookViewer.IsStyle = true;
        }

        /// <summary>
        /// Records the chapter index before leaving for BookInfos; coming back triggers ReLoad in
        /// OnNavigatedTo.
        /// </summary>
        private void BookmarksIconButton_Click(object sender, EventArgs e)
        {
            bookViewer.SetCurrentChapterIndex();
            NavigationService.Navigate(new Uri("/View/BookInfos.xaml", UriKind.Relative));

        }

        private void Jump_Click(object sender, EventArgs e)
        {
            Judge();
            bookViewer.Forbidden(true);
            this.FontSize.IsOpen = false;
            this.BrightRegulate.IsOpen = false;
            this.ReadStyle.IsOpen = false;
            bookViewer.IsStyle = false;
            this.Jump.IsOpen = true;
            // Converts the current index to a percentage with two decimals; for example, index 37
            // of 200 gives 3700 / 200 = 18.5. A TotalCount of 0 yields 100 instead of dividing by
            // zero.
            int num = bookViewer.GetCurrentIndex(out TotalCount);
            double value;
            if (TotalCount == 0)
                value = 100;
            else
                value = (Math.Round((double)(num * 100) / TotalCount, 2));
            isFirst = true;
            JumpPage.Value = value;
            JumpPage.Check(value);

        }
        private void Setting_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/SetPage.xaml", UriKind.Relative));
        }
        private void FontSizePage_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // Reads the popup's Value rather than the event data; a failure shows a toast
                // instead of propagating.
                bookViewer.SetFont(FontSizePage.Value);
            }
            catch (Exception)
            {
                CommonHelper.Toast(CommonHelper.ToastTitle, "设置字体失败。");
            }
        }

        private void BrightRegulatePage_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Stores the new brightness and applies it at once to the committed theme's
            // background; for example, 60 gives opacity 0.6.
            CurrentBookInfo.Brightness = BrightRegulatePage.Value;
            SetReaderStyle(CurrentTheme.Background, BrightRegulatePage.Value / 100.0);
        }
        protected override void OnBackKeyPress(CancelEventArgs e)
        {

            // Back returns false after closing an open popup, and that branch cancels the
            // navigation. Only with no popup open does FromPage decide what happens.
            if (Back())
            {
                switch (FromPage)
                {
                    case "Fixed":
                        // "Fixed" and "SetPage" both navigate to MainPage, tagged with
                        // FromPage=BookReader.
                        NavigationService.Navigate(new Uri("/MainPage.xaml?FromPage=BookReader", UriKind.Relative));
                        break;
                    case "SetPage":
                        NavigationService.Navigate(new Uri("/MainPage.xaml?FromPage=BookReader", UriKind.Relative));
                        break;
                    case "WebBooks":
                        try
                        {

                            // Offers the shelf only when the book has a file name and no entry in
                            // BookList.DataCollection has that file name.
                            if (CurrentBookInfo.bookinfo.FileName != null && BookList.DataCollection.Where(o => o.BookFileName == CurrentBookInfo.bookinfo.FileName).Count() == 0)
                            {
                                if (MessageBox.Show("喜欢本书就加入书架吧。", CommonHelper.ToastTitle, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                                {
                                    // Declining makes OnNavigatedFrom delete the book file instead
                                    // of saving its reading info.
                                    isSave = false;
                                }
                                else
                                {
                                    // The title is the file name with ".ebk3" removed; for
                                    // example, "abc.ebk3" becomes "abc". Replace removes every
                                    // occurrence, not only the suffix.
                                    Book book = new Book(CurrentBookInfo.bookinfo.FileName.Replace(".ebk3", ""), CurrentBookInfo.bookinfo.FileName);
                                    book.BookId = (uint)CurrentBookInfo.bookinfo.ID;
                                    book.DownloadPercent = 100;
                                    book.UpdateImageVisibility = System.Windows.Visibility.Visible;

                                    bio.CreateInfo(book.BookFileName, (int)book.BookId);
                                    // The same membership test is repeated just before the book is
                                    // inserted at index 0, so it lists first.
                                    if (CurrentBookInfo.bookinfo.FileName != null && BookList.DataCollection.Where(o => o.BookFileName == CurrentBookInfo.bookinfo.FileName).Count() == 0)
                                    {
                                        BookList.DataCollection.Insert(0, book);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {


                        }
                        break;
                    case "WebBooks1":
                        // Coming from "WebBooks1" always keeps the book on leaving.
                        isSave = true;
                        break;
                    default:
                        break;
                }

            }
            else
            {
                // Cancelling keeps the reader open after the popup has been closed.
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Commits the pending theme only when the style popup is open: applies it to the viewer
        /// and background, stores it, makes it CurrentTheme, refreshes the night-mode state of
        /// Light and the button, and leaves style mode. It does not close the popup; the callers do
        /// that. A failure shows a toast, and the old CurrentTheme stays.
        /// </summary>
        private void Judge()
        {

            if (ReadStyle.IsOpen)
            {
                if (selectTheme != null)
                {
                    try
                    {
                        bookViewer.ModifyTheme(selectTheme);
                        SetReaderStyle(selectTheme.Background, CurrentBookInfo.Brightness / 100.0);
                        ts.SetCurrentTheme(selectTheme);
                        CurrentTheme = selectTheme;
                        if (CurrentTheme.Name == "夜间模式")
                        {
                            ((ApplicationBarIconButton)this.ApplicationBar.Buttons[1]).IsEnabled = false;
                            Light = false;
                        }
                        else
                        {
                            ((ApplicationBarIconButton)this.ApplicationBar.Buttons[1]).IsEnabled = true;
                            Light = true;
                        }
                        bookViewer.IsStyle = false;
                    }
                    catch (Exception)
                    {

                        CommonHelper.Toast(CommonHelper.ToastTitle, "设置主题失败。");
                    }
                }
            }
        }
        /// <summary>
        /// Returns true, after calling Forbidden(false), only when all four popups are closed;
        /// while any popup is open it keeps Forbidden(true) and returns false.
        /// </summary>
        bool IsPopup()
        {
            if (FontSize.IsOpen || BrightRegulate.IsOpen || ReadStyle.IsOpen || Jump.IsOpen)
            {
                bookViewer.Forbidden(true);
                return false;
            }
            else
            {
                bookViewer.Forbidden(false);
                return true;
            }
        }
        /// <summary>
        /// When any popup is open, commits a pending theme exactly as Judge does, closes all four
        /// popups, re-enables the viewer and returns false. It returns true only when no popup was
        /// open.
        /// </summary>
        bool Back()
        {
            if (FontSize.IsOpen || BrightRegulate.IsOpen || ReadStyle.IsOpen || Jump.IsOpen)
            {
                if (ReadStyle.IsOpen)
                {
                    if (selectTheme != null)
                    {
                        try
                        {
                            bookViewer.ModifyTheme(selectTheme);
                            SetReaderStyle(selectTheme.Background, CurrentBookInfo.Brightness / 100.0);
                            ts.SetCurrentTheme(selectTheme);
                            CurrentTheme = selectTheme;
                            if (CurrentTheme.Name == "夜间模式")
                            {
                                ((ApplicationBarIconButton)this.ApplicationBar.Buttons[1]).IsEnabled = false;
                                Light = false;
                            }
                            else
                            {
                                ((ApplicationBarIconButton)this.ApplicationBar.Buttons[1]).IsEnabled = true;
                                Light = true;
                            }
                            bookViewer.IsStyle = false;
                        }
                        catch (Exception)
                        {

                            CommonHelper.Toast(CommonHelper.ToastTitle, "设置主题失败。");
                        }
                    }

                }
                FontSize.IsOpen = false;
                BrightRegulate.IsOpen = false;
                ReadStyle.IsOpen = false;
                Jump.IsOpen = false;
                bookViewer.Forbidden(false);


                return false;
            }
            return true;
        }

        /// <summary>
        /// jumpIdle drops re-entrant change events: while a jump runs it is false, and an event
        /// seen while false only resets it. The 300 ms sleep blocks the UI thread.
        /// </summary>
        private void JumpPage_ValueChanged(object sender, ValueChangedEventArgs e)
        {

            if (jumpIdle)
            {
                jumpIdle = false;
                JumpOperate();
                System.Threading.Thread.Sleep(300);
                jumpIdle = true;

            }
            else
            {
                jumpIdle = true;
            }
        }
        void JumpOperate()
        {
            // The slider value is rounded to two decimals before use.
            double percent = JumpPage.Value;
            percent = Math.Round(percent, 2);
            int index = 0;
            // At 99.99 or above, the index is TotalCount minus half of PageContainsCount, clamped
            // at 0. For example, 200 pages and a count of 10 give 195.
            if (percent >= 99.99)
            {
                index = TotalCount - bookViewer.pageprovider.PageContainsCount() / 2;
                if (index < 0)
                {
                    index = 0;
                }
            }
            else
            {
                // Otherwise the page is the percentage of TotalCount, with the fraction dropped by
                // the int cast; for example, 18.57% of 200 is 37.14, which becomes 37.
                index = (int)Math.Round(percent * TotalCount / 100.0, 2);
            }
            try
            {
                bookViewer.Jump(index);

            }
            catch (Exception)
            {

                CommonHelper.Toast(CommonHelper.ToastTitle, "页面跳转失败。");
            }

        }

        /// <summary>
        /// Closes the jump popup and re-enables the viewer before jumping, and calls
        /// SetAnimail(false) first. It shares jumpIdle with JumpPage_ValueChanged, so an event
        /// arriving mid-jump only resets the guard.
        /// </summary>
        private void JumpPage_ValueChangedAndClosed(object sender, ValueChangedEventArgs e)
        {
            Jump.IsOpen = false;
            bookViewer.Forbidden(false);
            if (jumpIdle)
            {
                jumpIdle = false;
                bookViewer.SetAnimail(false);
                JumpOperate();
                System.Threading.Thread.Sleep(300);
                jumpIdle = true;

            }
            else
            {
                jumpIdle = true;
            }
        }
    }
}
