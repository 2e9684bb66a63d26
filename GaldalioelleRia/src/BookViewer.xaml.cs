/*
 * Shows a book one page at a time, building pages through an IPageProvider picked by file
 * extension and keeping the reading position in CurrentBookInfo.bookinfo. ReLoad runs first: it
 * builds the page at the saved offset, then a background thread queues the neighbouring pages onto
 * the UI dispatcher. In 左右滑动 mode three Borders in slots hold the previous, shown and next page
 * and rotate under the Prev and Next storyboards, gated by canAnimal. In 上下滑动 mode slot 1 holds a
 * ListBox that grows at both ends, tracked by TopPageinfo and FootPageinfo. Gestures, bookmarks,
 * font and theme changes reuse these loaders, and SaveInfo stores the position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Galdalio.elleRia.BookView;
using System.Threading;
using System.IO;
using Microsoft.Phone.Controls;
namespace Galdalio.elleRia
{
    public partial class BookViewer : UserControl
    {
        /// <summary>
        /// Gives the display name for the title and saves book settings; Tap, Flick and
        /// SaveCurrentPosition write bookinfo back through it.
        /// </summary>
        private BookInfoOpera bio = new BookInfoOpera();
        /// <summary>
        /// When true, a tap turns the page wherever it lands; when false, a tap outside the central
        /// box first asks del whether it may turn.
        /// </summary>
        public bool IsStyle = false;
        /// <summary>
        /// Set by Back. Its bool result gates page turns from edge taps, and AddMark_Click calls it
        /// without using the result.
        /// </summary>
        private BackDel del;
        /// <summary>
        /// Created anew in each ReLoad; SetReaderStyle and isMark load their images through it, so
        /// they need ReLoad to have run.
        /// </summary>
        ThemeService ts;
        private BookInfo bookinfo;
        /// <summary>
        /// Keys are roles, not fixed Borders: 0 holds the previous page, 1 the page on screen and 2
        /// the next. Page turns swap which Border sits under each key. The 上下滑动 code only uses slot
        /// 1, where it puts the ListBox.
        /// </summary>
        private Dictionary<int, Border> slots = new Dictionary<int, Border>();
        private bool gestureAllowed;
        private bool gestureHadFlick;
        /// <summary>
        /// Set false when a page-turn storyboard starts, and set true again by its Completed
        /// handler, by a loader's finally block or by SetAnimail; AnimaNext and AnimaPrev return at
        /// once while it is false.
        /// </summary>
        private bool canAnimal = true;
        /// <summary>
        /// Both are reset to true at each GestureBegin and checked by the 左右滑动 flick branch before
        /// it turns.
        /// </summary>
        private bool canGoNextPage = true;
        private bool canGoPrevPage = true;
        double dragFactor;
        public IPageProvider pageprovider;
        /// <summary>
        /// padlock is held by the three loaders only while they queue their work on the dispatcher;
        /// _lock wraps the whole of AnimaNext and AnimaPrev.
        /// </summary>
        private static readonly object padlock = new object();
        private static object _lock = new object();
        private ViewerDisplayMode viewerDisplayMode = ViewerDisplayMode.Normal;
        /// <summary>
        /// Reading lets Tap and Flick turn pages; Forbidden switches it to None and back.
        /// </summary>
        private ViewerTouchMode viewerTouchMode = ViewerTouchMode.Reading;
        /// <summary>
        /// Set from the half of the control a gesture starts in: X below 240 means previous,
        /// otherwise next.
        /// </summary>
        bool isNextPage = true;
        Point ptPinchStart;
        /// <summary>
        /// ScrollViewer found inside the current list and cached after the first successful search.
        /// Each caller of InitListBox also sets it to null, so the next search finds the new list's
        /// viewer rather than the discarded one's.
        /// </summary>
        private ScrollViewer scrollViewer;
        /// <summary>
        /// Created after the constructor's first ReLoad has run, which is why ReLoad checks it for
        /// null before restarting it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;

        Theme currentTheme;//应用当前主题
        public Theme CurrentTheme { get { return currentTheme; } set { currentTheme = value; } }

        /// <summary>
        /// Page the position is saved from. In 上下滑动 mode the loaders and Move keep it current; page
        /// turns in 左右滑动 mode do not update it, so SaveInfo, GetCurrentIndex and the font, theme
        /// and bookmark methods refresh it from slot 1 first.
        /// </summary>
        private PageInfo currentPageInfo;//当前页数信息
        public PageInfo CurrentPageInfo { get { return currentPageInfo; } set { currentPageInfo = value; } }

        /// <summary>
        /// In 上下滑动 mode, the last page in the list; SetUpNextPage continues from its EndIndex and
        /// EndChapterIndex.
        /// </summary>
        private PageInfo footPageInfo;//最新页脚数信息
        public PageInfo FootPageinfo { get { return footPageInfo; } set { footPageInfo = value; } }

        /// <summary>
        /// In 上下滑动 mode, the first page in the list; SetUpPrevPage asks for the page before it from
        /// its StartIndex and ChapterIndex.
        /// </summary>
        private PageInfo topPageInfo;//最老页脚数信息
        public PageInfo TopPageinfo { get { return topPageInfo; } set { topPageInfo = value; } }

        /// <summary>
        /// ListBox that InitListBox puts into slot 1 for 上下滑动 mode; it stays null until then, which
        /// Move and Forbidden check.
        /// </summary>
        private ListBox listBox;//当前应用ListBox
        public ListBox list { get { return listBox; } set { listBox = value; } }
        #region 初始化

        /// <summary>
        /// Maps slot keys to the XAML Borders zero, one and two before ReLoad uses them. If ReLoad
        /// throws, Error moves bookinfo back to the start of the book and closes the provider, and
        /// the control still goes on to set up its clock and title.
        /// </summary>
        public BookViewer()
        {
            InitializeComponent();
            slots.Add(0, zero);
            slots.Add(1, one);
            slots.Add(2, two);
            Init.Begin();
            try
            {
                ReLoad();
                // Building the page moves bookinfo's chapter on to where the page ends; it is set
                // back to the shown page's, so a second load (OnNavigatedTo after a resume) opens
                // the same page.
                SetCurrentChapterIndex();
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            // Ticks once a second so the HH:mm clock changes within a second of the minute
            // turning; Close stops it and ReLoad starts it again.
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += (s, e) => txtTime.Text = DateTime.Now.ToString("HH:mm");
            timer.Start();
            // The title shows bio's display name for the file rather than the raw file name.
            txtBookName.Text = bio.GetShowName(bookinfo.FileName);
        }

        /// <summary>
        /// 书籍打开异常处理
        /// </summary>
        private void Error()
        {
            // Called from the loaders' catch blocks: moves bookinfo back to chapter 0, offset 0
            // and closes the provider. Nothing is saved here.
            bookinfo.CurrentChapterIndex = 0;
            bookinfo.CurrentCharacterOffset = 0;
            bookinfo.CurrentChapterI = 0;
            if (pageprovider != null)
            {
                pageprovider.Close();
            }
        }

        /// <summary>
        /// Same reset as the parameterless overload; the constructor calls this one.
        /// </summary>
        private void Error(Exception ex)
        {
            bookinfo.CurrentChapterIndex = 0;
            bookinfo.CurrentCharacterOffset = 0;
            bookinfo.CurrentChapterI = 0;
            if (pageprovider != null)
            {
                pageprovider.Close();
            }
        }

        /// <summary>
        /// One brush is shared by the title, percentage and clock text.
        /// </summary>
        public void SetForground(Theme theme)
        {
            Brush foregroundBrush = new SolidColorBrush(theme.Foreground);
            txtBookName.Foreground = foregroundBrush;
            txtPercentage.Foreground = foregroundBrush;
            txtTime.Foreground = foregroundBrush;
        }

        /// <summary>
        /// 加载书籍
        /// </summary>
        public void ReLoad()
        {
            // Loads the book from CurrentBookInfo.bookinfo at its saved chapter and offset. An
            // .ebk3 file gets PageProvider with SetProgress and Forbidden as callbacks, and any
            // other extension gets TxtPageProvider. Only the shown page is built here; a
            // background thread queues LoadNext or LoadNext2, so the neighbours are built on the
            // dispatcher after this method returns. The timer is null on the constructor's call
            // and restarted on later calls.
            if (timer != null)
                timer.Start();
            bookinfo = CurrentBookInfo.bookinfo;
            ts = new ThemeService();
            CurrentTheme = ts.GetCurrentTheme();
            SetForground(CurrentTheme);
  
            if (System.IO.Path.GetExtension(bookinfo.FileName) == ".ebk3")
            {
                pageprovider = new PageProvider(bookinfo, CurrentTheme, new ShowDel(this.SetProgress), new ShowDel(this.Forbidden));
            }
            else
            { 
                pageprovider = new TxtPageProvider(bookinfo, CurrentTheme);
            }


            if (pageprovider == null)
                return;
            // 左右滑动: the saved page goes straight into slot 1, and LoadNext fills slots 0 and 2.
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                slots[1].Child = pageprovider.GetPage(bookinfo.CurrentCharacterOffset,bookinfo.CurrentChapterIndex);
                if (slots[1].Child != null)
                {
                    // The code treats each provider page as a StackPanel carrying its PageInfo in
                    // Tag, and reads every position this way.
                    PageInfo info = ((slots[1].Child as StackPanel).Tag as PageInfo);
                    if (info != null)
                    {
                        txtPercentage.Text = info.Progress;
                        isMark(info);
                        Thread thread = new Thread(LoadNext);
                        thread.IsBackground = true;
                        thread.Start();
                    
                    }
                }
                else
                {
                    // No page at the saved position: the bookmark icon turns grey and no loader
                    // starts, so the slots stay empty.
                    isMark(null);
                }
            }
            else if (CurrentTheme.PageTransition == TransitionWay.上下滑动)
            {
                // 上下滑动: a fresh ListBox starts with this single page as top, foot and current;
                // LoadNext2 then adds at most one page at each end.
                InitListBox();
                scrollViewer = null;
                FrameworkElement fe = pageprovider.GetPage(bookinfo.CurrentCharacterOffset, bookinfo.CurrentChapterIndex);
          
                if (fe != null)
                {
                    list.Items.Add(fe);
                    TopPageinfo = FootPageinfo =CurrentPageInfo = (fe as StackPanel).Tag as PageInfo;
                    if (CurrentPageInfo != null)
                    {
                        txtPercentage.Text = FootPageinfo.Progress;
                        isMark(CurrentPageInfo);
                        Thread thread = new Thread(LoadNext2);
                        thread.IsBackground = true;
                        thread.Start();
                    }

                }
                else
                {
                    isMark(null);
                }
            }
        }
        /// <summary>
        /// Replaces slot 1's content with an empty ListBox and points list at it. Callers must also
        /// clear scrollViewer and reset TopPageinfo and FootPageinfo, since the old pages are gone
        /// with the old list.
        /// </summary>
        public void InitListBox()
        {
            slots[1].Child = null;
            list = new ListBox();//简单性能原因重新初始化
            list.IsTabStop = true;
            list.Margin = new Thickness(0, 0, 0, 0);
            slots[1].Child = list;
        }

        /// <summary>
        /// 设置背景,不透明黄纹理
        /// </summary>
        /// <param name="backgroundImg"></param>
        public void SetReaderStyle(string backgroundImg)
        {
            // A null or empty name falls back to the yellow background image. Needs ts, so ReLoad
            // must have run.
            if (string.IsNullOrEmpty(backgroundImg))
            {
                backgroundImg = "/Images/Background/readback_yellow.jpg";
            }
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = ts.GetBitmapImageByName(backgroundImg);
            LayoutRoot.Background = brush;
        }
        /// <summary>
        /// 设置背景色,透明度
        /// </summary>
        /// <param name="backgroundImg"></param>
        /// <param name="opacity"></param>
        public void SetReaderStyle(string backgroundImg, double opacity)
        {
            // Like the one-argument overload, but the image is stretched to fill and the opacity
            // is applied to the brush only, so the page text is not faded.
            if (string.IsNullOrEmpty(backgroundImg))
            {
                backgroundImg = "/Images/Background/readback_yellow.jpg";
            }
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = ts.GetBitmapImageByName(backgroundImg);
            brush.Stretch = Stretch.Fill;
            brush.Opacity = opacity;
            LayoutRoot.Background = brush;
        }
        //加载下一页
        public void LoadNext()
        {
            // Runs on a background thread, but its work does not: the page setup is queued with
            // Dispatcher.BeginInvoke and runs on the UI thread, with padlock held only while
            // queuing. It fills the next page and then the previous one, and its finally sets
            // canAnimal back to true even when a page fails and Error has reset the position.
            lock (padlock)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        SetUpNextPage();
                        SetUpPrevPage();
                    }
                    catch (Exception ex)
                    {
                        Error();
                    }
                    finally { canAnimal = true; }
                });
            }
        }
        //仿多看加载下一页
        public void LoadNext2()
        {
            // Same as LoadNext but uses SetUpPrevPage2, which does not cross into the previous
            // chapter. SetUpPrevPage starts this loader right after rebuilding the list at a
            // chapter start; with SetUpPrevPage here, a null page at the new list's top would
            // start another chapter request and list rebuild.
            lock (padlock)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        SetUpNextPage();
                        SetUpPrevPage2();
                    }
                    catch (Exception ex)
                    {
                        Error();
                    }
                    finally { canAnimal = true; }
                });
            }
        }

        /// <summary>
        /// Used by Jump in 上下滑动 mode. The Jump variants add at most one page each way and never
        /// call CheckDownNext or CheckDownPrev, so a jump does not start a chapter load by itself.
        /// </summary>
        public void LoadNextJump()
        {
            lock (padlock)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        SetUpNextPageJump();
                        SetUpPrevPageJump();
                    }
                    catch (Exception ex)
                    {
                        Error();
                    }
                    finally { canAnimal = true; }
                });
            }
        }

        //上一页
        public void AnimaPrev()
        {
            // Turns back one page in 左右滑动 mode. If slot 0 is empty it either reports the start of
            // the book or asks the provider for the previous chapter, passing AnimaPrev itself as
            // the callback and returning while it is not ready. Otherwise the storyboard is bound
            // to the Borders in their current roles, the roles rotate, and Prev_Completed refills
            // slot 0.
            lock (_lock) 
            {
                if (!canAnimal)
                    return;
                PageInfo info = (slots[1].Child as StackPanel).Tag as PageInfo;

                #region 检查索引下一页对象准备
                if (slots[0].Child == null)
                {
                    if (info.IsFirstPage && info.ChapterIndex == 0)
                    {
                        MessageBox.Show("已经是第一页了。");
                        return;
                    }
                    else 
                    {
                        int prevOffset;
                        // prevOffset receives the offset to page back from in the previous
                        // chapter; the current page is then rebuilt to start where that page ends,
                        // so the two pages meet with no gap or overlap.
                        bool chapterReady = pageprovider.CheckDownPrev(info.ChapterIndex - 1,out prevOffset, new AllDel(this.AnimaPrev));
                        if (chapterReady)
                        {
                            slots[0].Child = pageprovider.GetPrevPage(prevOffset,info.ChapterIndex);
                            if (slots[0].Child == null)
                                return;
                            PageInfo pinfo = (slots[0].Child as StackPanel).Tag as PageInfo;
                            slots[1].Child = pageprovider.GetPage(pinfo.EndIndex, pinfo.EndChapterIndex);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                #endregion
                canAnimal = false;
                Prev.Stop();
                // Targets are bound before rotating: child 0 gets the Border holding the previous
                // page, child 1 the shown page and child 2 the next page.
                Storyboard.SetTargetName(Prev.Children[0], slots[0].Name);
                Storyboard.SetTargetName(Prev.Children[1], slots[1].Name);
                Storyboard.SetTargetName(Prev.Children[2], slots[2].Name);

                // Rotation example: Borders A, B, C under keys 0, 1, 2 become C, A, B. The
                // previous page in A is now shown, B becomes the next page, and C waits under key
                // 0 still holding its old page until Prev_Completed replaces it.
                Border temp = slots[2];
                slots[2] = slots[1];
                slots[1] = slots[0];
                slots[0] = temp;
                info = (slots[1].Child as StackPanel).Tag as PageInfo;
                txtPercentage.Text = info.Progress;
                Prev.Begin();

                isMark(info);
            }
        }
        /// <summary>
        /// Builds the new previous page into slot 0 from the shown page's start, then lets the next
        /// turn through.
        /// </summary>
        private void Prev_Completed(object sender, EventArgs e)
        {
            SetUpPrevPage();
            canAnimal = true;
        }

        /// <summary>
        /// 设置是否允许翻页动画
        /// </summary>
        /// <param name="aminal"></param>
        public void SetAnimail(bool aminal) 
        {
            // Overrides the canAnimal gate directly; false blocks AnimaNext and AnimaPrev until a
            // Completed handler, a loader or this method sets it true.
            canAnimal = aminal;
        }


        //下一页
        public void AnimaNext()
        {
            // Mirror of AnimaPrev for the next page. With slot 2 empty it stops at the book's end
            // (a last page whose EndChapterIndex is at or past TotalChapters - 1) or requests
            // chapter EndChapterIndex + 1 with AnimaNext as the callback, then builds that
            // chapter's page from the shown page's EndIndex.
            lock (_lock)
            {
                if (!canAnimal)
                    return;
             
                PageInfo info = (slots[1].Child as StackPanel).Tag as PageInfo;
                #region 检查索引下一页对象准备 
                if (slots[2].Child == null)
                {
                    if (info.IsLastPage && info.EndChapterIndex >= CurrentBookInfo.bookinfo.TotalChapters - 1)
                    {
                        MessageBox.Show("已经是最后一页了。");
                        return;
                    }
                    else
                    {
                        bool chapterReady = pageprovider.CheckDownNext(info.EndChapterIndex + 1, new AllDel(this.AnimaNext));
                        if (chapterReady)
                        {
                            slots[2].Child = pageprovider.GetPage(info.EndIndex, info.EndChapterIndex + 1);
                        }
                        else 
                        {
                            return;
                        }
                    }
                   

                }
                #endregion
                canAnimal = false;
                Next.Stop();
                Storyboard.SetTarget(Next.Children[0], slots[0]);
                Storyboard.SetTarget(Next.Children[1], slots[1]);
                Storyboard.SetTarget(Next.Children[2], slots[2]);

                // Rotation example: Borders A, B, C under keys 0, 1, 2 become B, C, A. The next
                // page in C is shown, B becomes the previous page, and A waits under key 2 for
                // Next_Completed to build the new next page.
                Border temp = slots[0];
                slots[0] = slots[1];
                slots[1] = slots[2];
                slots[2] = temp;
                // If the chapter-crossing GetPage above gave no page, slot 1 is now empty and the
                // percentage and bookmark keep describing the page just left.
                if (slots[1].Child != null)
                {
                    info = (slots[1].Child as StackPanel).Tag as PageInfo;
                }
                txtPercentage.Text = info.Progress;
                Next.Begin();

                isMark(info);
            }
        }
        /// <summary>
        /// Builds the page after the new shown page into slot 2, then lets the next turn through.
        /// </summary>
        private void Next_Completed(object sender, EventArgs e)
        {
            SetUpNextPage();
            canAnimal = true;
        }

        /// <summary>
        /// Fills in the page after the current one. 左右滑动: slot 2 gets the page from slot 1's
        /// EndIndex, which may be null at a chapter end; AnimaNext then handles the crossing. 上下滑动:
        /// appends the page after FootPageinfo; at a chapter end it requests the next chapter with
        /// SetUpNextPage2 as callback and, when ready, appends the page the provider builds there
        /// from FootPageinfo's EndIndex.
        /// </summary>
        public void SetUpNextPage()
        {
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                PageInfo info = (slots[1].Child as StackPanel).Tag as PageInfo;
                slots[2].Child = pageprovider.GetPage(info.EndIndex, info.EndChapterIndex);
            }
            else if (CurrentTheme.PageTransition == TransitionWay.上下滑动)
            {
                FrameworkElement fe = pageprovider.GetPage(FootPageinfo.EndIndex,FootPageinfo.EndChapterIndex);
                if (fe != null)
                {
                    list.Items.Add(fe);
                    FootPageinfo = (fe as StackPanel).Tag as PageInfo;
                }
                else
                {
                    // End of book: the foot is already the last page of the last chapter, so
                    // nothing is appended.
                    if (FootPageinfo.IsLastPage && FootPageinfo.EndChapterIndex >= CurrentBookInfo.bookinfo.TotalChapters - 1)
                    {
                        return;
                    }
                    else
                    {
                        bool chapterReady = pageprovider.CheckDownNext(FootPageinfo.EndChapterIndex + 1, new AllDel(this.SetUpNextPage2));
                        if (chapterReady)
                        {
                            FrameworkElement fe1 = pageprovider.GetPage(FootPageinfo.EndIndex, FootPageinfo.EndChapterIndex + 1);
                            if (fe1 != null)
                            {
                                list.Items.Add(fe1);
                                FootPageinfo = (fe1 as StackPanel).Tag as PageInfo;
                            }
                        }
                        else
                        {
                            return;
                        }

                    }

                }


            }
        }

        /// <summary>
        /// Acts only in 上下滑动 mode. Instead of appending, it discards the list and starts a new one
        /// whose only page follows FootPageinfo, making that page both top and foot;
        /// CurrentPageInfo is left unchanged. Its own chapter request passes SetUpNextPage as the
        /// callback.
        /// </summary>
        public void SetUpNextPage2()
        {
           if (CurrentTheme.PageTransition == TransitionWay.上下滑动)
            {
                InitListBox();
                scrollViewer = null;
                FrameworkElement fe = pageprovider.GetPage(FootPageinfo.EndIndex, FootPageinfo.EndChapterIndex);

                if (fe != null)
                {
                    list.Items.Add(fe);
                    TopPageinfo = FootPageinfo = (fe as StackPanel).Tag as PageInfo;

                }
                else
                {
                    if (FootPageinfo.IsLastPage && FootPageinfo.EndChapterIndex >= CurrentBookInfo.bookinfo.TotalChapters - 1)
                    {
                        return;
                    }
                    else
                    {
                        bool chapterReady = pageprovider.CheckDownNext(FootPageinfo.EndChapterIndex + 1, new AllDel(this.SetUpNextPage));
                        if (chapterReady)
                        {
                            FrameworkElement fe1 = pageprovider.GetPage(FootPageinfo.EndIndex, FootPageinfo.EndChapterIndex + 1);
                            if (fe1 != null)
                            {
                                list.Items.Add(fe1);
                                TopPageinfo = FootPageinfo = (fe1 as StackPanel).Tag as PageInfo;
                            }
                        }
                        else
                        {
                            return;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Fills in the page before the current one. 左右滑动: slot 0 gets the provider's previous page
        /// from slot 1's StartIndex. 上下滑动: prepends the page before TopPageinfo and scrolls one
        /// item down so the page on screen stays put; at a chapter start it requests the previous
        /// chapter and, when ready, restarts the list from that chapter's page at prevOffset and
        /// runs LoadNext2.
        /// </summary>
        public void SetUpPrevPage()
        {
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                PageInfo info = (slots[1].Child as StackPanel).Tag as PageInfo;
                slots[0].Child = pageprovider.GetPrevPage(info.StartIndex, info.ChapterIndex);
            }
            else if (CurrentTheme.PageTransition == TransitionWay.上下滑动)
            {
                FrameworkElement fe = pageprovider.GetPrevPage(TopPageinfo.StartIndex, TopPageinfo.ChapterIndex);
                if (fe != null)
                {
                    list.Items.Insert(0, fe);
                    TopPageinfo = (fe as StackPanel).Tag as PageInfo;
                    if (scrollViewer == null)
                    {
                        // A null result leaves scrollViewer null, so the search is tried again on
                        // the next call.
                        scrollViewer = FindChildOfType<ScrollViewer>(list);
                    }
                    if (scrollViewer != null)
                    {
                        // Inserting at index 0 shifts each item down one place, and the offset is
                        // counted in items, so it moves by one to keep the same page on screen:
                        // viewing item 3 at offset 3, that page becomes item 4 and the offset
                        // becomes 4.
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 1);
                    }
                }
                else
                {
                    // Start of book: there is nothing to prepend.
                    if (TopPageinfo.IsFirstPage && TopPageinfo.ChapterIndex == 0)
                    {
                        return;
                    }
                    else
                    {
                        int prevOffset;
                        bool chapterReady = pageprovider.CheckDownPrev(TopPageinfo.ChapterIndex - 1, out prevOffset, new AllDel(this.SetUpPrevPage));
                        if (chapterReady)
                        {
                            // At a chapter start the list is replaced rather than extended, so the
                            // reader lands on the previous chapter's page, with top, foot and
                            // current all set to it.
                            InitListBox();
                            scrollViewer = null;
                            FrameworkElement fe1 = pageprovider.GetPrevPage(prevOffset, TopPageinfo.ChapterIndex);
                            if (fe1 != null)
                            {
                                list.Items.Add(fe1);
                                TopPageinfo = FootPageinfo =CurrentPageInfo = (fe1 as StackPanel).Tag as PageInfo;
                                if (CurrentPageInfo != null)
                                {
                                    txtPercentage.Text = FootPageinfo.Progress;
                                    isMark(CurrentPageInfo);
                                    Thread thread = new Thread(LoadNext2);
                                    thread.IsBackground = true;
                                    thread.Start();
                                }
                                else
                                {
                                    isMark(null);
                                }
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
        } 
        //仿多看专用(无第二次加载)
        public void SetUpPrevPage2()
        {
            // SetUpPrevPage without the chapter-crossing branch: in 上下滑动 mode, when the provider
            // has no earlier page, the list is left as it is.
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                PageInfo info = (slots[1].Child as StackPanel).Tag as PageInfo;
                slots[0].Child = pageprovider.GetPrevPage(info.StartIndex, info.ChapterIndex);
            }
            else if (CurrentTheme.PageTransition == TransitionWay.上下滑动)
            {
                FrameworkElement fe = pageprovider.GetPrevPage(TopPageinfo.StartIndex, TopPageinfo.ChapterIndex);
                if (fe != null)
                {
                    list.Items.Insert(0, fe);
                    TopPageinfo = (fe as StackPanel).Tag as PageInfo;
                    if (scrollViewer == null)
                    {
                        scrollViewer = FindChildOfType<ScrollViewer>(list);
                    }
                    if (scrollViewer != null)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Jump variant of SetUpNextPage: in 上下滑动 mode a null page ends it without a chapter
        /// request.
        /// </summary>
        public void SetUpNextPageJump()
        {
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                PageInfo info = (slots[1].Child as StackPanel).Tag as PageInfo;
                slots[2].Child = pageprovider.GetPage(info.EndIndex, info.EndChapterIndex);
            }
            else if (CurrentTheme.PageTransition == TransitionWay.上下滑动)
            {
                FrameworkElement fe = pageprovider.GetPage(FootPageinfo.EndIndex, FootPageinfo.EndChapterIndex);
                if (fe != null)
                {
                    list.Items.Add(fe);
                    FootPageinfo = (fe as StackPanel).Tag as PageInfo;
                }
            }
        }
        /// <summary>
        /// Jump variant of SetUpPrevPage: prepends within the chapter only, keeping the shown page
        /// in place with the same one-item scroll.
        /// </summary>
        public void SetUpPrevPageJump()
        {
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                PageInfo info = (slots[1].Child as StackPanel).Tag as PageInfo;
                slots[0].Child = pageprovider.GetPrevPage(info.StartIndex, info.ChapterIndex);
            }
            else if (CurrentTheme.PageTransition == TransitionWay.上下滑动)
            {
                FrameworkElement fe = pageprovider.GetPrevPage(TopPageinfo.StartIndex, TopPageinfo.ChapterIndex);
                if (fe != null)
                {
                    list.Items.Insert(0, fe);
                    TopPageinfo = (fe as StackPanel).Tag as PageInfo;
                    if (scrollViewer == null)
                    {
                        scrollViewer = FindChildOfType<ScrollViewer>(list);
                    }
                    if (scrollViewer != null)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 1);
                    }
                }
            }
        }

        /// <summary>
        /// 上下滑动 mode: scrolls the list one page forward or back, and the page now on screen
        /// becomes the current page. Reaching either end of the list builds one more page there.
        /// </summary>
        public void Move(bool next)
        {
            // The vertical offset is used directly as an item index. Example: at offset 2 with 4
            // items, next scrolls to 3, the last item, so SetUpNextPage appends a fifth; a target
            // below 0 or past the last item does nothing.
            if (list == null || list.Items.Count == 0)
                return;
            if (scrollViewer == null)
            {
                scrollViewer = FindChildOfType<ScrollViewer>(list);
            }
            int index = (int)scrollViewer.VerticalOffset + (next ? 1 : -1);
            if (index < 0 || index >= list.Items.Count)
                return;
            scrollViewer.ScrollToVerticalOffset(index);
            CurrentPageInfo = (list.Items[index] as StackPanel).Tag as PageInfo;
            txtPercentage.Text = CurrentPageInfo.Progress;
            isMark(CurrentPageInfo);
            if (next && index == list.Items.Count - 1)
            {
                SetUpNextPage();
            }
            else if (!next && index == 0)
            {
                SetUpPrevPage();
            }
        }

        #endregion 
        #region 手势处理

        private void gestureListener_GestureBegin(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // Acts only in 左右滑动 mode: records whether touch is allowed and which half the gesture
            // starts in, and reopens both flick directions. In 上下滑动 mode the event is left
            // unhandled.
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动) 
            {
                gestureAllowed = viewerTouchMode == ViewerTouchMode.Reading;
                if (!gestureAllowed)
                {
                    return;
                }

                if (e.GetPosition(this).X < 240)
                {
                    isNextPage = false;
                }
                else
                {
                    isNextPage = true;
                }
                gestureHadFlick = false;
                canGoNextPage = true;
                canGoPrevPage = true;
                e.Handled = true;
            }
        }

        private void gestureListener_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            try
            {
                // With IsStyle false, a tap outside the box X 36 to 444 by Y 230 to 350 calls del
                // and turns only if it returns true; a tap inside the box skips del. A turn also
                // needs Reading touch mode and 左右滑动 mode, and X below 240 goes back. Example: a
                // tap at (100, 500) is outside the box, so del decides, then AnimaPrev runs.
                bool canTurn = true;
                if (!this.IsStyle)
                {
                    Point point1 = e.GetPosition(this.LayoutRoot);
                    if (point1.X < 36 || point1.X > 444 || point1.Y < 230 || point1.Y > 350)
                    {
                        canTurn = this.del();
                    }
                }
                gestureAllowed = viewerTouchMode == ViewerTouchMode.Reading;
                if (!gestureAllowed)
                {
                    return;
                }

                if (gestureAllowed && !canTurn)
                {
                    return;
                }
                if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
                {
                    Point ptTappedPosRelativeToLayoutRoot = e.GetPosition(this);
                    if (ptTappedPosRelativeToLayoutRoot.X < 240)
                    {
                        isNextPage = false;
                    }
                    else
                    {
                        isNextPage = true;
                    }
                    if (isNextPage)
                    {
                        AnimaNext();
                    }
                    else
                    {
                        AnimaPrev();
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure while turning resets the position to the start of the book and saves
                // it through bio.
                bookinfo.CurrentChapterIndex = 0;
                bookinfo.CurrentCharacterOffset = 0;
                bio.SaveSetting(bookinfo);
            }
        }
        //滑动
        private void gestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            try
            {
                // Angles are the flick direction in degrees. 左右滑动: within 45 degrees of 0 goes
                // back through AnimaPrev, 135 to 225 goes forward through AnimaNext. 上下滑动: 30 to
                // 150 moves back a page, 210 to 330 moves forward. Angles between these bands do
                // nothing; for example a flick at 180 degrees calls AnimaNext.
                gestureAllowed = viewerTouchMode == ViewerTouchMode.Reading;
                if (!gestureAllowed)
                {
                    return;
                }
                if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
                {
                    if (viewerTouchMode != ViewerTouchMode.Pinching)
                    {
                        if ((e.Angle < 45.0 || e.Angle > 315.0))
                        {
                            if (canGoPrevPage)
                            {
                                gestureHadFlick = true;
                                AnimaPrev();
                            }
                        }
                        else if (e.Angle > 135.0 &&
                            e.Angle < 225.0 &&  canGoNextPage)
                        {
                            gestureHadFlick = true;
                            AnimaNext();
                        }
                    }
                }
                else if (CurrentTheme.PageTransition == TransitionWay.上下滑动)
                {
                    if (viewerTouchMode != ViewerTouchMode.Pinching)
                    {
                        if (e.Angle > 30 && e.Angle < 150)
                        {
                            gestureHadFlick = true;
                            Move(false);
                        }
                        else if (e.Angle > 210 && e.Angle < 330)
                        {
                            gestureHadFlick = true;
                            Move(true);
                        }
                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Same reset and save as in Tap.
                bookinfo.CurrentChapterIndex = 0;
                bookinfo.CurrentCharacterOffset = 0;
                bio.SaveSetting(bookinfo);
            }
        }

        private void gestureListener_GestureCompleted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // Reopens gestureAllowed after each gesture, so Hold sees it false only while the
            // gesture in progress was refused by GestureBegin, Tap or Flick.
            gestureAllowed = true;
        }

        /// <summary>
        /// 长按
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gestureListener_Hold(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // Marks a long press handled unless the current gesture was refused.
            if (!gestureAllowed)
                return;
            e.Handled = true;
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// 关闭书本，释放指针
        /// </summary>
        public void Close()
        {
            // Stops the clock first, so it stops even when no provider was ever created; ReLoad
            // restarts it.
            timer.Stop();
            if (pageprovider == null)
                return;
            pageprovider.Close();
        }

        /// <summary>
        /// 保存书本信息
        /// </summary>
        public void SaveInfo()
        {
            // Writes the shown page's position and the read time into bookinfo and saves them
            // through SaveCurrentPosition, then copies LastRead onto the book's entry in
            // BookList.DataCollection. If no entry has this file name, First throws and the catch
            // leaves the list as it is.
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                if (slots[1].Child != null)
                {
                    CurrentPageInfo = ((slots[1].Child as StackPanel).Tag as PageInfo);
                }
            }
            
            bookinfo.LastRead = DateTime.Now;
            SaveCurrentPosition();
            try
            {
                BookList.DataCollection.Where(o => o.BookFileName == bookinfo.FileName).First().LastRead = bookinfo.LastRead;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 保存书本信息
        /// </summary>
        private void SaveCurrentPosition()
        {
            // Copies chapter, start offset and ChapterI from CurrentPageInfo into bookinfo before
            // saving; with no current page it saves CurrentBookInfo.bookinfo as it stands.
            if (CurrentPageInfo != null)
            {
                bookinfo.CurrentChapterIndex = CurrentPageInfo.ChapterIndex;
                bookinfo.CurrentCharacterOffset = CurrentPageInfo.StartIndex;
                bookinfo.CurrentChapterI = CurrentPageInfo.ChapterI;
                bio.SaveSetting(bookinfo);
            }
            else
            {
                bio.SaveSetting(CurrentBookInfo.bookinfo);
            }
        }

        /// <summary>
        /// Breadth-first search of the visual tree below root, returning the first element of type
        /// T or null; root itself is not tested and children at each level are checked from last to
        /// first. A ListBox whose template has not been applied yet has no children, so the search
        /// can return null.
        /// </summary>
        private static T FindChildOfType<T>(DependencyObject root) where T : class
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                    {
                        return typedChild;
                    }
                    queue.Enqueue(child);
                }
            }

            return null;
        }
        #endregion    

        /// <summary>
        /// 设置字体，重新分页
        /// </summary>
        /// <param name="fontSzie"></param>
        public void SetFont(double fontSzie)
        {
            // Repaginates at a new font size from the shown page's start. The provider gets the
            // book's pagination font family, the 480 by 710 page size (replacing the 450 by 600
            // that ChangeTheme sets) and LoadFont before any page is built. The shown page is
            // rebuilt in place and LoadNext queues the neighbours in both modes.
            CurrentBookInfo.FontSize = fontSzie;
            pageprovider.SetFont(new FontFamily(bookinfo.PaginationFontFamily), CurrentBookInfo.FontSize);
            pageprovider.SetPageSize(new Size(480, 710));
            pageprovider.LoadFont();
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                CurrentPageInfo = (slots[1].Child as StackPanel).Tag as PageInfo;
                slots[1].Child = pageprovider.GetPage(CurrentPageInfo.StartIndex, CurrentPageInfo.ChapterIndex);
                txtPercentage.Text = (((slots[1].Child as StackPanel).Tag) as PageInfo).Progress;           
                Thread thread = new Thread(LoadNext);
                thread.IsBackground = true;
                thread.Start();      
            }
            else
            {
                // 上下滑动: restarts the list with the rebuilt page as top, foot and current.
                InitListBox();
                scrollViewer = null;
                FrameworkElement fe = pageprovider.GetPage(CurrentPageInfo.StartIndex,CurrentPageInfo.ChapterIndex);
                list.Items.Add(fe);
                TopPageinfo = FootPageinfo = CurrentPageInfo = (fe as StackPanel).Tag as PageInfo;
                txtPercentage.Text = FootPageinfo.Progress;
                Thread thread = new Thread(LoadNext);
                thread.IsBackground = true;
                thread.Start();
            }    
        }
        /// <summary>
        /// 禁止为TRUE
        /// </summary>
        /// <param name="forbid"></param>
        public void Forbidden(bool forbid)
        {
            // Callback for the .ebk3 provider: true shows txtGeli and sets touch mode None, which
            // makes Tap and Flick return early; false hides it and restores Reading. The label
            // change is queued on Deployment.Current.Dispatcher, so it may be called from any
            // thread, and happens only once a ListBox exists; the touch mode changes either way.
            if (list != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (forbid)
                    {
                        txtGeli.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {

                        txtGeli.Visibility = System.Windows.Visibility.Collapsed;
                    }
                });
            }
            if (forbid)
            {
                viewerTouchMode = ViewerTouchMode.None;
            }
            else
            {
                viewerTouchMode = ViewerTouchMode.Reading;
            }

        }

        /// <summary>
        /// 切换主题
        /// </summary>
        /// <param name="theme"></param>
        public FrameworkElement ChangeTheme(Theme theme)
        {
            // Builds and returns a page at the current position in the given theme at 450 by 600,
            // without placing it in the viewer or changing CurrentTheme; returns null when there
            // is no current page. The provider keeps that size and theme until SetFont or
            // ModifyTheme sets them again.
            pageprovider.SetPageSize(new Size(450, 600));
            pageprovider.SetTheme(theme);
            FrameworkElement fe;
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                if (slots[1].Child != null)
                {
                    CurrentPageInfo = (slots[1].Child as StackPanel).Tag as PageInfo;
                    fe = pageprovider.GetPage(CurrentPageInfo.StartIndex, CurrentPageInfo.ChapterIndex);
                }
                else
                {
                    fe = null;
                }
            }
            else
            {
                if (CurrentPageInfo != null)
                {
                    fe = pageprovider.GetPage(CurrentPageInfo.StartIndex, CurrentPageInfo.ChapterIndex);
                }
                else 
                {
                    fe = null;
                }
            }
            return fe;
        }

        /// <summary>
        /// 应用主题配置，重新分页
        /// </summary>
        /// <param name="theme"></param>
        public void ModifyTheme(Theme theme)
        {
            // Applies a theme and repaginates from the current page's start. In 左右滑动 mode it needs
            // a page in slot 1 and returns without one, after the provider has already taken the
            // new theme. CurrentTheme is replaced before rebuilding because the loaders read its
            // PageTransition, and the new theme's transition picks the layout, so this can switch
            // between the two modes.
            pageprovider.SetPageSize(new Size(480, 710));
            pageprovider.LoadFont();
            pageprovider.SetTheme(theme);
            SetForground(theme);
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                if (slots[1].Child != null)
                {
                    CurrentPageInfo = (slots[1].Child as StackPanel).Tag as PageInfo;
                }
                else 
                {
                    return;
                }

            }
            CurrentTheme = theme;

            // Example: going from 左右滑动 to 上下滑动, CurrentPageInfo was taken from slot 1 above and
            // the new list starts from its StartIndex.
            if (theme.PageTransition == TransitionWay.左右滑动)
            {

                slots[1].Child = pageprovider.GetPage(CurrentPageInfo.StartIndex, CurrentPageInfo.ChapterIndex);
                txtPercentage.Text = (((slots[1].Child as StackPanel).Tag) as PageInfo).Progress;           
                Thread thread = new Thread(LoadNext);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                InitListBox();
                scrollViewer = null;
                FrameworkElement fe = pageprovider.GetPage(CurrentPageInfo.StartIndex, CurrentPageInfo.ChapterIndex);
                list.Items.Add(fe);
                TopPageinfo = FootPageinfo =CurrentPageInfo = (fe as StackPanel).Tag as PageInfo;
                txtPercentage.Text = FootPageinfo.Progress;
                Thread thread = new Thread(LoadNext2);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// 获取当前页码相对于整本书籍的偏移位置
        /// </summary>
        /// <param name="TotalIndex">整本书总字数</param>
        /// <returns>当前页码相对于整本书籍的索引</returns>
        public int GetCurrentIndex(out int TotalIndex)
        {
            // Returns the current page's start offset, with the book's total character count in
            // TotalIndex. A last page returns the total instead, and no page returns 0. Example:
            // with 50000 characters, a page starting at 1200 gives 1200, and the last page gives
            // 50000 whatever its start.
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                if (slots[1].Child != null)//Move
                {
                    CurrentPageInfo = (slots[1].Child as StackPanel).Tag as PageInfo;
                }

            }
            
            TotalIndex = bookinfo.TotalCharacterCount;
            if (CurrentPageInfo == null)
                return 0;
            if (CurrentPageInfo.IsLastPage)
            {
                return TotalIndex;
            }
            else
            {
                return CurrentPageInfo.StartIndex;
            }
        }

        /// <summary>
        /// 跳转到指定偏移位置
        /// </summary>
        /// <param name="offset"></param>
        public void Jump(int offset)
        {
            // An offset that no chapter start passes, such as the last chapter's own start, lies
            // in the last chapter.
            int ci = bookinfo.Chapters[bookinfo.Chapters.Count - 1].ChapterIndex;
            // Finds the chapter holding offset from the CharacterIndex values in Chapters, read as
            // ascending. Example: starts 0, 1000, 2500 and offset 1200: the first start above 1200
            // is 2500 at i = 2, so Chapters[1] is chosen; offset 3000 exceeds 2500 and takes the
            // last chapter; an offset below the first start takes the first.
            if (offset > this.bookinfo.Chapters[bookinfo.Chapters.Count - 1].CharacterIndex)
            {
                ci = bookinfo.Chapters[bookinfo.Chapters.Count - 1].ChapterIndex;
            }
            else
            {
                    for (int i = 0; i < bookinfo.Chapters.Count; i++)
                    {
                        if (bookinfo.Chapters[i].CharacterIndex > offset)
                        {
                            if (i == 0)
                            {
                                ci = bookinfo.Chapters[0].ChapterIndex;
                            }
                            else
                            {
                                ci = bookinfo.Chapters[i - 1].ChapterIndex;
                            }
                            break;
                        }
                    }
                    // A single chapter entry with ChapterIndex above 0 and offset 0 resolves to
                    // the chapter index just before it.
                    if (bookinfo.Chapters.Count == 1 && offset == 0 && bookinfo.Chapters[0].ChapterIndex > 0)
                    {
                        ci = bookinfo.Chapters[0].ChapterIndex - 1;
                    }
               
            }

            // The page at offset in the chosen chapter becomes the shown page. 左右滑动 fills the
            // slots through LoadNext; 上下滑动 restarts the list and adds neighbours through
            // LoadNextJump.
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                slots[1].Child = pageprovider.GetPage(offset, ci);
                PageInfo info = (slots[1].Child as StackPanel).Tag as PageInfo;
                txtPercentage.Text = info.Progress;
                isMark(info);        
                Thread thread = new Thread(LoadNext);
                thread.IsBackground = true;
                thread.Start();
            }
            else if (CurrentTheme.PageTransition == TransitionWay.上下滑动)
            {
                InitListBox();
                scrollViewer = null;
                FrameworkElement fe = pageprovider.GetPage(offset, ci);
                list.Items.Add(fe);
                TopPageinfo = FootPageinfo = CurrentPageInfo = (fe as StackPanel).Tag as PageInfo;
                txtPercentage.Text = FootPageinfo.Progress;
                isMark(CurrentPageInfo);
                Thread thread = new Thread(LoadNextJump);
                thread.IsBackground = true;
                thread.Start();
            }
        }
     
        /// <summary>
        /// 标记模式
        /// </summary>
        /// <param name="pi"></param>
        public void isMark(PageInfo pi)
        {
            // Lights the bookmark button when the provider has a mark at the page's StartIndex,
            // and greys it for no page or no mark. Uses ts and pageprovider, so ReLoad must have
            // run.
            ImageBrush brush = new ImageBrush();
            if (pi == null)
            {
                brush.ImageSource = ts.GetBitmapImageByName("/Images/书签_hui.png");
            }
            else
            {
                if (pageprovider.HasMark(pi.StartIndex))
                {
 
                    brush.ImageSource = ts.GetBitmapImageByName("/Images/书签.png");
                }
                else
                {
 
                    brush.ImageSource = ts.GetBitmapImageByName("/Images/书签_hui.png");
                }
            }
            AddMark.Background = brush;
        }

        //回退
        public void Back(BackDel del) 
        {
            // Stores the callback that Tap uses for edge taps and AddMark_Click calls first.
            this.del = del;
        }

        //保存当前页数信息
        public void SetCurrentChapterIndex()
        {
            // Copies the current page's chapter into CurrentBookInfo.bookinfo without saving it.
            // For .txt files (extension compared in lower case) the provider's Cal first
            // recomputes the chapter from the page's StartIndex, and both ChapterIndex and
            // ChapterI on the page take that value.
            if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
            {
                if (slots[1].Child != null)//Move
                {
                    CurrentPageInfo = (slots[1].Child as StackPanel).Tag as PageInfo;
                }

            }

            if (CurrentPageInfo != null)
            {
                
                if (System.IO.Path.GetExtension(CurrentBookInfo.bookinfo.FileName).ToLower() == ".txt")
                {
                    CurrentPageInfo.ChapterIndex = CurrentPageInfo.ChapterI = pageprovider.Cal(CurrentPageInfo.StartIndex);
                }
                CurrentBookInfo.bookinfo.CurrentChapterIndex = CurrentPageInfo.ChapterIndex;
                CurrentBookInfo.bookinfo.CurrentChapterI = CurrentPageInfo.ChapterI;
            }
        }

        /// <summary>
        /// Callback for the .ebk3 provider; opening or closing the Progress popup is queued on this
        /// control's dispatcher, so the provider can call it from any thread.
        /// </summary>
        private void SetProgress(bool show)
        {
            Dispatcher.BeginInvoke(() =>
                {
                Progress.IsOpen = show;
                });
        }

        /// <summary>
        /// Adds a bookmark at the current page. It calls del first without using the result, then
        /// restores Reading touch mode. A missing page or empty ProgressText gives a failure toast;
        /// SaveMark returning false means the mark already exists and the icon is left unchanged;
        /// any exception gives a short toast.
        /// </summary>
        private void AddMark_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                del();
                this.Forbidden(false);
                if (CurrentTheme.PageTransition == TransitionWay.左右滑动)
                {
                    if (slots[1].Child != null)//Move
                    {
                        CurrentPageInfo = (slots[1].Child as StackPanel).Tag as PageInfo;
                    }

                }
                if (CurrentPageInfo == null || string.IsNullOrEmpty(CurrentPageInfo.ProgressText))
                {
                    CommonHelper.Toast(CommonHelper.ToastTitle, "添加书签失败!");
                    return;
                }
                if (pageprovider.SaveMark(CurrentPageInfo))
                {
                    ImageBrush brush = new ImageBrush();
                    brush.ImageSource = ts.GetBitmapImageByName("/Images/书签.png");
                    AddMark.Background = brush;
                    CommonHelper.Toast(CommonHelper.ToastTitle, "添加书签成功!");
                }
                else
                {
                    CommonHelper.Toast(CommonHelper.ToastTitle, "已存在该书签!");
                }
            }
            catch (Exception ex)
            {
                CommonHelper.Toast("添加书签失败!", 1000);
            }

        }
    }
}
