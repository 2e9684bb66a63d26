/*
 * Shows server web pages in webBrowser1 and acts on JSON messages those pages send through
 * ScriptNotify. OnNavigatedTo picks a start page from the "url" query value. webBrowser1_Navigated
 * keeps a private back stack that enables the app-bar back button, and that button steps back by
 * running script in the page. Login, register, collect, recharge and profile actions each request
 * a URL with WebClient and report the JSON reply. Download actions keep the request in
 * mJsonDownloadREQ for later callbacks, then either hand a whole book to DownloadBook or append
 * one chapter to an ebk3 file in isolated storage and open BookReader.xaml.
 */
#pragma warning disable 108

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.ComponentModel;
using Galdalio.elleRia.BookView;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using Galdalio.elleRia.EBK3;
using System.IO;
using System.Collections;
using Newtonsoft.Json;

namespace Galdalio.elleRia.View
{
    public partial class WebBooks : PhoneApplicationPage
    {
        /// <summary>
        /// Back stack of URIs the browser has left. webBrowser1_Navigated pushes and pops it, and
        /// GetHistory hands out this same instance. A non-empty stack is what enables the app-bar
        /// back button.
        /// </summary>
        private Stack<Uri> historyUsr = new Stack<Uri>();
        /// <summary>
        /// URI of the page now shown. It is null until the first Navigated and again after
        /// ClearHistory; while it is null, the next navigation pushes nothing onto historyUsr.
        /// </summary>
        private Uri historyUsrCurrUrl = null;
        /// <summary>
        /// Last parsed download request from the page. The download callbacks and the Charging/Free
        /// handlers read its Data fields when they run, so it must still describe the request that
        /// started them.
        /// </summary>
        private JsonDownloadREQ mJsonDownloadREQ;
        private IsolatedStorageSettings _appseting = null;
        /// <summary>
        /// Set by SetCanBack to the stack returned by GetHistory, so it is the same object as
        /// historyUsr. It stays null until SetCanBack first runs.
        /// </summary>
        private Stack<Uri> history;
        /// <summary>
        /// Zero-based chapter number taken from the request's cp value in DownLoad. The callback in
        /// downloadOneChapter reads it later to open the reader at that chapter.
        /// </summary>
        private int chapterIndex;
        /// <summary>
        /// Set once a start page has been chosen. Later arrivals on this page then keep the current
        /// web page instead of loading the start page again.
        /// </summary>
        private bool pageOpened = false;
        /// <summary>
        /// Cleared while a download request is being handled and set back to true on the exit paths
        /// of the download flows.
        /// </summary>
        private bool isDownChapter = true;
        /// <summary>
        /// Raw "url" query value that selects the start page in OnNavigatedTo.
        /// </summary>
        public string WebFrom = "";
        /// <summary>
        /// Guards the back button. btnBack clears it before stepping back, and Navigated or the
        /// no-network branch of goBack sets it again, so further taps during one step are ignored.
        /// </summary>
        private bool gostate = true;
        /// <summary>
        /// Shared downloader that ChargingDown uses to start whole-book downloads. FreeDown creates
        /// its own local instance instead.
        /// </summary>
        private DownloadBook db = new DownloadBook();
        /// <summary>
        /// Creates and loads BookInfo records by book file name for the download flows.
        /// </summary>
        private BookInfoOpera bio = new BookInfoOpera();
        /// <summary>
        /// Wires the browser's Navigating, Navigated and NavigationFailed events in code.
        /// Navigating shows the loading overlay, Navigated updates the back stack, and
        /// NavigationFailed hides the overlay.
        /// </summary>
        public WebBooks()
        {
            InitializeComponent();
            webBrowser1.Navigated += new EventHandler<NavigationEventArgs>(webBrowser1_Navigated);
            webBrowser1.Navigating += new EventHandler<NavigatingEventArgs>(webBrowser1_Navigating);
            webBrowser1.NavigationFailed += new NavigationFailedEventHandler(webBrowser1_NavigationFailed);
        }

        /// <summary>
        /// 当从父窗口跳转到这里会触发事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The overlay is shown before anything else so that a slow first load shows progress;
            // the browser's load events hide it again.
            canvas1.Visibility = Visibility.Visible;
            ProgBar.Visibility = Visibility.Visible;

            try
            {
                base.OnNavigatedTo(e);

                // Reading a missing "url" key throws. The empty catch below swallows it, and the
                // page is left as it is.
                WebFrom = NavigationContext.QueryString["url"];
                if (!pageOpened)
                {
                    // "1" to "4" pick the sell-well, woman, man and personal-center pages, and
                    // "充值" picks the recharge page. Any other value returns before pageOpened is
                    // set, so the value is checked again on the next arrival.
                    switch (WebFrom)
                    {
                        case "1":
                            sellWhell();
                            break;
                        case "2":
                            woman();
                            break;
                        case "3":
                            man();
                            break;
                        case "4":
                            peopleone();
                            break;
                        case "充值":
                            Recharge();
                            break;
                        default:
                            return;
                    }
                }                

                pageOpened = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the live historyUsr stack, not a copy, so callers that push or pop change the
        /// page's back history.
        /// </summary>
        public Stack<Uri> GetHistory()
        {
            return historyUsr;
        }
        /// <summary>
        /// 清除历史记录
        /// </summary>
        public void ClearHistory()
        {
            // Empties the back stack and forgets the current URL. The next Navigated then finds
            // currUri null and pushes nothing, so the page it lands on becomes the new root.
            historyUsr.Clear();
            SetCurrentUrl(1, null);
        }

        /// <summary>
        /// 返回当前请求地址
        /// </summary>
        /// <returns></returns>
        public Uri GetCurrentUrl()
        {
            return historyUsrCurrUrl;
        }
        /// <summary>
        /// Only mUri is stored; idx is not read.
        /// </summary>
        public void SetCurrentUrl(int idx, Uri mUri)
        {
            historyUsrCurrUrl = mUri;
        }

        /// <summary>
        /// 返回按钮 goBack的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack(Object sender, EventArgs e)
        {
            // gostate stays false until webBrowser1_Navigated, or the no-network branch in goBack,
            // sets it again. A second tap before the page changes therefore does nothing.
            if (gostate)
            {
                gostate = false;
                goBack();
            }
        }
        private void goBack() 
        {
            isDownChapter = true;
            // With an empty back stack there is nothing to go back to, so the first app-bar button
            // is disabled. The code treats Buttons[0] as the back button.
            if (historyUsr.Count == 0)
            {
                ApplicationBarIconButton backButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                backButton.IsEnabled = false;
            }
            else
            {
                try
                {
                    // Without a network the step is skipped and gostate is re-armed, so the button
                    // can be tried again.
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        // Back is done inside the page with history.go(-1), so the browser's own
                        // history picks the target. When it lands, Navigated sees that the URI
                        // equals the top of historyUsr and pops it.
                        if (webBrowser1 != null)
                            webBrowser1.InvokeScript("eval", "if(history.length > 0){history.go(-1)}");
                    }
                    else
                        gostate = true;
                }
                catch (Exception)
                {
                    // InvokeScript throws when the script cannot run in the current page. The user
                    // is then told of a network error and sent to MainPage.xaml.
                    MessageBox.Show("网络错误。");
                    NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// 判断返回按钮是否能用
        /// </summary>
        /// <param name="index"></param>
        private void SetCanBack(int index)
        {
            // The index argument is not read; the button state depends only on whether the back
            // stack holds any URI. Failures such as a missing app bar are ignored.
            try
            {
                ApplicationBarIconButton backButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                history = GetHistory();
                if (history != null && history.Count > 0)
                {
                    backButton.IsEnabled = true;
                }
                else
                {
                    backButton.IsEnabled = false;
                }
            }
            catch (Exception){}
        }

        private void webBrowser1_Navigated(object sender, NavigationEventArgs e)
        {
            // Sets a fixed opaque background colour on the browser after each navigation.
            webBrowser1.Background = new SolidColorBrush(Color.FromArgb(255, 106, 179, 206));
            Stack<Uri> history = GetHistory();
            Uri currUri = GetCurrentUrl();
            Uri lastUri = null;

            if (history.Count > 0)
                lastUri = history.Peek();

            // Example: page A is shown and the stack is empty. Going to B pushes A and makes B
            // current. history.go(-1) then lands on A, which equals the stack top, so A is popped
            // and becomes current, leaving the stack empty. Landing on the URI already current
            // changes nothing.
            if (currUri != e.Uri)
            {
                if (e.Uri == lastUri)
                {
                    history.Pop();
                }
                else
                {

                    // currUri is null on the first navigation and after ClearHistory. Nothing is
                    // pushed then, so that page has no back entry.
                    if (currUri != null)
                        history.Push(currUri);
                }

                SetCurrentUrl(1, e.Uri);
            }

            // Refreshes the back button and re-arms gostate for the next btnBack tap.
            SetCanBack(1);
            gostate = true;
        }

        /// <summary>
        /// The browser's Loaded and LoadCompleted both hide the overlay that Navigating and
        /// OnNavigatedTo show.
        /// </summary>
        private void webBrowser1_Loaded(object sender, RoutedEventArgs e)
        {
            canvas1.Visibility = Visibility.Collapsed;
            ProgBar.Visibility = Visibility.Collapsed;
        }

        private void webBrowser1_LoadCompleted(object sender, NavigationEventArgs e)
        {
            canvas1.Visibility = Visibility.Collapsed;
            ProgBar.Visibility = Visibility.Collapsed;
        }

        private void webBrowser1_Navigating(object sender, NavigatingEventArgs e)
        {
            canvas1.Visibility = Visibility.Visible;
            ProgBar.Visibility = Visibility.Visible;
        }

        public void loading()
        {
            // Marshals to the UI thread through the Dispatcher, so it may be called from a
            // background thread. stopLoad sets the same properties directly and so needs the UI
            // thread.
            Dispatcher.BeginInvoke(() =>
                {
                    canvas1.Visibility = Visibility.Visible;
                    ProgBar.Visibility = Visibility.Visible;
                }
            );
        }

        public void stopLoad()
        {
            canvas1.Visibility = Visibility.Collapsed;
            ProgBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A failed navigation only hides the overlay. historyUsr and the back button are left as
        /// they were.
        /// </summary>
        private void webBrowser1_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            canvas1.Visibility = Visibility.Collapsed;
            ProgBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 后退
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// 畅销榜
        /// </summary>
        private void sellWhell()
        {
            try
            {
                // The URL is cached in the static CommonHelper.sellWellUrl. The settings store is
                // read only while that cache is null, so a value found once is reused for the rest
                // of the run.
                if (CommonHelper.sellWellUrl == null)
                {
                    try
                    {
                        _appseting = IsolatedStorageSettings.ApplicationSettings;
                        if (_appseting.Contains("sellWellUrl"))
                            CommonHelper.sellWellUrl = _appseting["sellWellUrl"].ToString();
                    }
                    catch (Exception ex) { }
                }
                
                // Falls back to CommonHelper.URL when no sell-well URL is known, and AddParameters
                // is appended to either. A Uri that cannot be built throws and is swallowed by the
                // outer catch.
                if (CommonHelper.sellWellUrl != null)
                    webBrowser1.Navigate(new Uri(CommonHelper.sellWellUrl + CommonHelper.AddParameters));
                else
                    webBrowser1.Navigate(new Uri(CommonHelper.URL + CommonHelper.AddParameters));
            }
            catch(Exception ex){}
        }

        /// <summary>
        /// 女生
        /// </summary>
        private void woman()
        {
            try
            {
                // Same lookup as sellWhell: the static cache first, then the "WomanUrl" setting,
                // then CommonHelper.Woman as the fallback address.
                if (CommonHelper.WomanUrl == null)
                {
                    _appseting = IsolatedStorageSettings.ApplicationSettings;
                    if (_appseting.Contains("WomanUrl"))
                        CommonHelper.WomanUrl = _appseting["WomanUrl"].ToString();
                }

                if (CommonHelper.WomanUrl != null)
                    webBrowser1.Navigate(new Uri(CommonHelper.WomanUrl + CommonHelper.AddParameters));
                else
                    webBrowser1.Navigate(new Uri(CommonHelper.Woman + CommonHelper.AddParameters));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// 男生
        /// </summary>
        private void man()
        {
            try
            {

                // Same pattern, using the "ManUrl" setting and the CommonHelper.Man fallback.
                if (CommonHelper.ManUrl == null)
                {
                    _appseting = IsolatedStorageSettings.ApplicationSettings;
                    if (_appseting.Contains("ManUrl"))
                        CommonHelper.ManUrl = _appseting["ManUrl"].ToString();
                }
                
                if (CommonHelper.ManUrl != null)
                    webBrowser1.Navigate(new Uri(CommonHelper.ManUrl + CommonHelper.AddParameters));
                else
                    webBrowser1.Navigate(new Uri(CommonHelper.Man + CommonHelper.AddParameters));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// 个人中心;
        /// </summary>
        private void peopleone()
        {    
            try
            {
                // Unlike the page URLs, the credentials are reloaded from the settings on every
                // call, overwriting any value already held in CommonHelper.rgt and LoginName.
                _appseting = IsolatedStorageSettings.ApplicationSettings;
                if (_appseting.Contains("rgt"))
                    CommonHelper.rgt = _appseting ["rgt"].ToString();
                if (_appseting.Contains("LoginName"))
                    CommonHelper.LoginName = _appseting["LoginName"].ToString();
            }
            catch (Exception e) { }

            // Second source: userName.dat holds rgt on its first line and the login name on its
            // second. ReadLine returns null past the end, so a one-line file leaves LoginName
            // null. A missing file throws and is ignored.
            if (CommonHelper.LoginName == null || CommonHelper.rgt == null)
            {
                try 
                {

                    using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream isfs = isf.OpenFile("userName.dat", FileMode.Open, FileAccess.Read))
                        {
                            using (StreamReader reader = new StreamReader(isfs))
                            {
                                CommonHelper.rgt = reader.ReadLine();
                                CommonHelper.LoginName = reader.ReadLine();
                            }
                        }
                    }
                }
                catch (Exception e) { }
            }



            // Third source: if either value is still null, the server is asked to register a user
            // automatically. The personal page is opened only when that reply arrives.
            if (CommonHelper.LoginName == null || CommonHelper.rgt == null)
            {
                try 
                {
                    WebClient webClient1 = new WebClient();
                    webClient1.DownloadStringAsync(new Uri( CommonHelper.galdaLioUrl + "/zybook/u/p/register.php?action=autoRegisterByLoginName"));
                    webClient1.DownloadStringCompleted += new DownloadStringCompletedEventHandler((object sender, DownloadStringCompletedEventArgs e) =>
                        {
                            try
                            {
                                // A failed request leaves both values null, so the next call to
                                // peopleone tries the registration again.
                                if (e.Error != null)
                                {
                                    return;
                                }

                                LoginName loginName = JsonConvert.DeserializeObject<LoginName>(e.Result);
                                if (loginName == null) return;
                                CommonHelper.rgt = loginName.data.registertype;
                                CommonHelper.LoginName = loginName.data.UserName;

                                // The new credentials go to both userName.dat and the settings,
                                // the same two places read above. Remove comes before Add because
                                // Add throws when the key already exists.
                                ProFileHelp.createFile("userName.dat", CommonHelper.rgt + "\r\n" + CommonHelper.LoginName);

                                IsolatedStorageSettings _appseting1 = IsolatedStorageSettings.ApplicationSettings;
                                if (_appseting1.Contains("rgt"))
                                    _appseting1.Remove("rgt");
                                _appseting1.Add("rgt", CommonHelper.rgt);

                                if (_appseting1.Contains("LoginName"))
                                    _appseting1.Remove("LoginName");
                                _appseting1.Add("LoginName", CommonHelper.LoginName);
                                _appseting1.Save();

                                // This path navigates with CommonHelper.IndividualUrl as it
                                // stands. It does not do the settings lookup or use the Individual
                                // fallback of the else branch.
                                webBrowser1.Navigate(new Uri(CommonHelper.IndividualUrl + CommonHelper.AddParameters));
                            }
                            catch (Exception ex) { }
                        }
                      );
                }
                catch (Exception e) { }
            }
            else
            {
                try
                {
                    // Known user: the personal-center URL comes from the static cache, then the
                    // "IndividualUrl" setting, then CommonHelper.Individual.
                    if (CommonHelper.IndividualUrl == null)
                    {
                        _appseting = IsolatedStorageSettings.ApplicationSettings;
                        if (_appseting.Contains("IndividualUrl"))
                            CommonHelper.IndividualUrl = _appseting["IndividualUrl"].ToString();
                    }

                    if (CommonHelper.IndividualUrl != null)
                        webBrowser1.Navigate(new Uri(CommonHelper.IndividualUrl + CommonHelper.AddParameters));
                    else
                        webBrowser1.Navigate(new Uri(CommonHelper.Individual + CommonHelper.AddParameters));
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// 充值：
        /// </summary>
        private void Recharge()
        {
            try
            {
                    // Opens the recharge page directly. ChargingDown and ChargingDownChapter
                    // navigate to the same address when a charging reply asks the user to
                    // recharge.
                    webBrowser1.Navigate(new Uri(CommonHelper.galdaLioUrl + "/zybook/u/p/recharging.php?&action=cardpay&key=3R" + CommonHelper.AddParameters));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// 刷新按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefresh_Click(Object sender, EventArgs e)
        {
            Refresh();
        }
        private void Refresh()
        {
            try
            {
                // If Source is null, reading AbsoluteUri throws, and the catch hides the overlay
                // that Navigating may have shown. Otherwise the page is navigated to its own
                // address and also reloaded by script.
                if (webBrowser1.Source.AbsoluteUri != null)
                {
                    webBrowser1.Navigate(new Uri(webBrowser1.Source.AbsoluteUri));
                    webBrowser1.InvokeScript("eval", "location.reload()");
                }
            }
            catch (Exception e)
            {
                canvas1.Visibility = Visibility.Collapsed;
                ProgBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 首页按钮的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void goTop_Click(Object sender, EventArgs e)
        {
            // Leaves the browser and goes to the app's main page.
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 搜索书按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void searchBook_Click(object sender, EventArgs e)
        {
            // Search uses the same cache, setting and fallback order as the start pages, with the
            // "searchUrl" key and CommonHelper.Search as the fallback.
            if (CommonHelper.searchUrl == null)
            {
                _appseting = IsolatedStorageSettings.ApplicationSettings;
                if (_appseting.Contains("searchUrl"))
                    CommonHelper.searchUrl = _appseting["searchUrl"].ToString();
            }
            
            if (CommonHelper.searchUrl != null)
                webBrowser1.Navigate(new Uri(CommonHelper.searchUrl + CommonHelper.AddParameters));
            else
                webBrowser1.Navigate(new Uri(CommonHelper.Search + CommonHelper.AddParameters));
        }
        //填加客户端js调用的方法
        private void webBrowser1_ScriptNotify(object sender, NotifyEventArgs e)
        {
            try
            {
                // e.Value is the string the page passed to window.external.notify. It is parsed as
                // JSON with an Action field.
                string content = e.Value;
                if (content.Length == 0)
                {
                    return;
                }
                // The whole string is passed on, not just the action, because each handler
                // deserializes it again into its own typed shape. Unknown actions fall through the
                // switch and are ignored, and parse errors are swallowed.
                JsonAction jsonAction = JsonConvert.DeserializeObject<JsonAction>(content);
                switch (jsonAction.Action)
                { 
                    // download and onlineReader share one handler. DownLoad reads
                    // mJsonDownloadREQ.Action later to open a shelf book at once for onlineReader
                    // at chapter index 0.
                    case "download": DownLoad(content); break;
                    case "onlineReader": DownLoad(content); break;
                    case "login": Login(content); break;
                    case "alert": ShowPageMsg(content); break;
                    case "register": Register(content); break;
                    case "logout": Logout(); break;
                    case "collect": Collect(content); break;
                    case "recharge": Recharge(content); break;
                    case "modifyUserInfo": ModifyUserInfo(content); break;
                    case "changePwd": ChangePwd(content); break;
                    case "hssCollect": HssCollect(content); break;
                    case "checkCode": CheckCode(content); break;
                    case "findPassword": FindPassword(content); break;
                }
            }
            catch (Exception ex)
            {

            }
        }


        
        /// <summary>
        /// Shows message in a plain message box on this page.
        /// </summary>
        public void callClient_alert(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Handles a download or onlineReader request. It checks the file name, then branches on
        /// whether the book is on the shelf and on DownloadType. DownloadType 2 takes the chapter
        /// path: a local chapter, or one chapter from the server, ending in the reader. Any other
        /// type asks the server about the whole book and ends in DownloadBook.
        /// </summary>
        private void DownLoad(string content)
        {
            canvas1.Visibility = Visibility.Visible;
            ProgBar.Visibility = Visibility.Visible;
            
            isDownChapter = false;
            try
            {
                // Stored in the field, not a local, because every later callback of this flow
                // reads the request from there.
                mJsonDownloadREQ = JsonConvert.DeserializeObject<JsonDownloadREQ>(content);
            }
            catch (Exception ex)
            {                
                canvas1.Visibility = Visibility.Collapsed;
                ProgBar.Visibility = Visibility.Collapsed;
                isDownChapter = true;
                MessageBox.Show("当前章节下载失败。");
                return;
            }

            // Rejects names that could point outside the storage root or are not ebk3 files,
            // before anything is written under that name.
            if (!IsBookFileName(mJsonDownloadREQ.Data.FileName))
            {
                canvas1.Visibility = Visibility.Collapsed;
                ProgBar.Visibility = Visibility.Collapsed;
                isDownChapter = true;
                MessageBox.Show("当前章节下载失败。");
                return;
            }

            // cp is one-based and chapterIndex zero-based: cp "3" gives 2.
            if (mJsonDownloadREQ.Data.DownloadType == 2)
                chapterIndex = int.Parse(mJsonDownloadREQ.Data.cp) - 1;
            
            if (BookList.DataCollection != null)
            {
                // The shelf is searched by exact file name, and the first match decides whether
                // the book is treated as local.
                Book book = BookList.DataCollection.FirstOrDefault(s => s.BookFileName == mJsonDownloadREQ.Data.FileName);
                try
                {
                    if (book != null && book.BookName != null)
                    {
                        // A shelf book below 100 percent is still downloading, so nothing else is
                        // started for it.
                        if (book.DownloadPercent != 100)
                        {
                            canvas1.Visibility = Visibility.Collapsed;
                            ProgBar.Visibility = Visibility.Collapsed;

                            isDownChapter = true;
                            MessageBox.Show("当前书籍正在下载请稍候……");
                            canvas1.Visibility = Visibility.Collapsed;
                            ProgBar.Visibility = Visibility.Collapsed;
                            return;
                        }

                        if (mJsonDownloadREQ.Data.DownloadType == 2)
                        {
                            isDownChapter = false;
                            if (book.DownloadPercent != 100)
                            {
                                canvas1.Visibility = Visibility.Collapsed;
                                ProgBar.Visibility = Visibility.Collapsed;

                                isDownChapter = true;
                                canvas1.Visibility = Visibility.Collapsed;
                                ProgBar.Visibility = Visibility.Collapsed;
                                MessageBox.Show("当前书籍正在下载请稍候……");
                                return;
                            }
                            try
                            {
                                // onlineReader for the first chapter (cp "1") opens the shelf book
                                // as it is, without looking at its chapters.
                                if (chapterIndex == 0 && mJsonDownloadREQ.Action == "onlineReader")
                                {
                                    readBook(book);
                                    return;
                                }
                                
                                BookInfo bookinfo = bio.LoadInfo(book.BookFileName);

                                Ebk3Open ebk3Open = new Ebk3Open();
                                // The chapter list is read from the ebk3 file, and the file is
                                // closed straight after. A null list ends the request with only
                                // the overlay hidden.
                                if (ebk3Open.EBK3Open(book.BookFileName) == 1)
                                {

                                }
                                List<ChapterListModel> mChapterlist = ebk3Open.EBK3GetChapterList();

                                ebk3Open.EBK3Close();

                                if (mChapterlist == null)
                                {
                                    canvas1.Visibility = Visibility.Collapsed;
                                    ProgBar.Visibility = Visibility.Collapsed;
                                    return;
                                }

                                if (mChapterlist != null)
                                {
                                    // If the wanted chapter is already in the file, it is opened
                                    // from storage and no request is made. Example: cp "3" gives
                                    // chapterIndex 2, which matches a model whose chapter_index1
                                    // is 2.
                                    foreach (ChapterListModel model in mChapterlist)
                                    {
                                        if (chapterIndex == model.chapter_index1)
                                        {
                                            toReadBook(book.BookName, chapterIndex, "本地");
                                            canvas1.Visibility = Visibility.Collapsed;
                                            ProgBar.Visibility = Visibility.Collapsed;
                                            isDownChapter = true;                                                
                                            return;
                                        }
                                    }
                                }
                                
                                // The cover sits beside the book under the same name with .jpg and
                                // is fetched only when that file is missing. The WebClient is
                                // stored on the book so that webClient_CoverDownloadCompleted can
                                // find the book by sender.
                                string fileName = book.BookFileName.Replace(".ebk3", ".jpg");
                                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                                {
                                    if (!isolatedStorageFile.FileExists(fileName))
                                    {
                                        WebClient webClient = new WebClient();
                                        book.WebClientCover = webClient;
                                        string strDownBut = null;
                                        strDownBut = "http://covers.example:15000/i/b/jpg/135180/";
                                        strDownBut += book.BookId.ToString();
                                        strDownBut += ".jpg";
                                        webClient.OpenReadAsync(new Uri(strDownBut));
                                        webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_CoverDownloadCompleted);
                                    }
                                    else
                                    {
                                        book.LoadCover();
                                    }
                                }

                                // Requests the chapter itself. The server's reply says whether it
                                // is free or charged, and downWebClient_DownloadoneChapter routes
                                // it on.
                                WebClient downWebClient = new WebClient();
                                downWebClient.DownloadStringAsync(new Uri(mJsonDownloadREQ.Data.Url + CommonHelper.AddParameters));
                                downWebClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(downWebClient_DownloadoneChapter);
                            }
                            catch (Exception ex) 
                            {
                                MessageBox.Show("当前章节下载失败。");
                                canvas1.Visibility = Visibility.Collapsed;
                                ProgBar.Visibility = Visibility.Collapsed;
                                isDownChapter = true;
                                return;
                            }
                        }
                        else
                        {
                            // A whole-book request for a shelf book at 100 percent finds the book
                            // already complete, so nothing is downloaded.
                            canvas1.Visibility = Visibility.Collapsed;
                            ProgBar.Visibility = Visibility.Collapsed;
                            MessageBox.Show("当前书籍已下载。");
                            isDownChapter = true;
                        }
                    }
                    else if (mJsonDownloadREQ.Data.DownloadType == 2)
                    {
                        // Book not on the shelf, chapter request: first the book head is fetched
                        // from EBK3HeadUrl by FileId and saved under FileName. EBK3AppendChap
                        // later needs that file to add the chapter to.
                        isDownChapter = false;
                        try
                        {
                            WebClient downCWebClient = new WebClient();
                            downCWebClient.OpenReadAsync(new Uri(CommonHelper.EBK3HeadUrl + "&bid=" + mJsonDownloadREQ.Data.FileId + CommonHelper.AddParameters, UriKind.Absolute));
                            downCWebClient.OpenReadCompleted += new OpenReadCompletedEventHandler(
                                (object sender, OpenReadCompletedEventArgs e) =>
                                {
                                    if (e.Error != null)
                                    {
                                        MessageBox.Show("网络错误，下载失败。");
                                        canvas1.Visibility = Visibility.Collapsed;
                                        ProgBar.Visibility = Visibility.Collapsed;
                                        isDownChapter = true;
                                        return;
                                    }

                                    if (e.Result == null)
                                    {
                                        MessageBox.Show("网络错误，下载失败。");
                                        canvas1.Visibility = Visibility.Collapsed;
                                        ProgBar.Visibility = Visibility.Collapsed;
                                        isDownChapter = true;
                                        return;
                                    }
                                    // The whole reply is read into one array sized by
                                    // stream.Length and written to storage in a single call.
                                    Stream stream = e.Result;
                                    byte[] data = new byte[stream.Length];
                                    stream.Read(data, 0, data.Length);

                                    ProFileHelp.writeFile(mJsonDownloadREQ.Data.FileName, data);

                                    // The chapter request starts only after the head has been
                                    // written, because its completion appends to that file.
                                    WebClient downloadChapter = new WebClient();
                                    downloadChapter.DownloadStringAsync(new Uri(mJsonDownloadREQ.Data.Url + CommonHelper.AddParameters));
                                    downloadChapter.DownloadStringCompleted += new DownloadStringCompletedEventHandler(downWebClient_DownloadoneChapter);

                                    // tempBook is not added to the shelf here; ChargingDownChapter
                                    // inserts its own Book later. Example: FileName "abc.ebk3"
                                    // gives the book name "abc".
                                    Book tempBook = new Book(mJsonDownloadREQ.Data.FileName.Replace(".ebk3", ""), mJsonDownloadREQ.Data.FileName);
                                    tempBook.BookId = (uint)int.Parse(mJsonDownloadREQ.Data.FileId);
                                    tempBook.DownloadPercent = 100;

                                    BookInfo bookinfo = bio.CreateInfo(tempBook.BookFileName, (int)tempBook.BookId);

                                    isDownChapter = false;                                    
                                    string fileName = tempBook.BookFileName.Replace(".ebk3", ".jpg");
                                    using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                                    {
                                        // This cover uses webClient_CoverDownload, which takes the
                                        // file name from mJsonDownloadREQ. tempBook is not in
                                        // DataCollection, so the sender lookup in
                                        // webClient_CoverDownloadCompleted would find no book.
                                        if (!isolatedStorageFile.FileExists(fileName))
                                        {
                                            WebClient webClient = new WebClient();
                                            tempBook.WebClientCover = webClient;
                                            string strDownBut = null;
                                            strDownBut = "http://covers.example:15000/i/b/jpg/135180/";
                                            strDownBut += tempBook.BookId.ToString();
                                            strDownBut += ".jpg";
                                            webClient.OpenReadAsync(new Uri(strDownBut));
                                            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_CoverDownload); 
                                        }
                                        else
                                        {
                                            tempBook.LoadCover();
                                        }
                                    }
                                }
                                );
                        }
                        catch (Exception ex)
                        {
                            isDownChapter = true;
                            MessageBox.Show("当前章节下载失败。");
                            return;
                        }
                    }
                    else
                    {
                        // Whole-book request for a book not on the shelf. The reply goes to
                        // downWebClient_DownloadStringCompleted, which can start DownloadBook.
                        WebClient downWebClient = new WebClient();
                        downWebClient.DownloadStringAsync(new Uri(mJsonDownloadREQ.Data.Url + CommonHelper.AddParameters));
                        downWebClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(downWebClient_DownloadStringCompleted);
                        isDownChapter = true;
                    }
                }
                catch(Exception e) { }
            }
        }

        /// <summary>
        /// Accepts a bare ebk3 file name. "abc.ebk3" passes, while "dir/abc.ebk3" and "c:abc.ebk3"
        /// fail the separator check. "abc.EBK3" fails the ordinal, case-sensitive suffix check,
        /// ".ebk3" alone fails the length check, and null or "" fail the first test.
        /// </summary>
        private static bool IsBookFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(new char[] { '/', '\\', ':' }) < 0
                && Path.GetFileName(name) == name
                && name.EndsWith(".ebk3", StringComparison.Ordinal)
                && name.Length > ".ebk3".Length;
        }

        /// <summary>
        /// Saves a cover for a book not yet on the shelf, naming the file from the current download
        /// request. A failed request saves nothing, and LoadCover is not called here.
        /// </summary>
        private void webClient_CoverDownload(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null) return;

                string fileName = mJsonDownloadREQ.Data.FileName.Replace(".ebk3", ".jpg");

                Stream stream = e.Result;
                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Any existing file is deleted first because FileMode.CreateNew throws when
                    // the file exists.
                    if (isolatedStorageFile.FileExists(fileName))
                        isolatedStorageFile.DeleteFile(fileName);

                    byte[] buffer = new byte[1024];

                    using (IsolatedStorageFileStream isolatedStorageFileStream = isolatedStorageFile.OpenFile(fileName, FileMode.CreateNew))
                    {
                        int count = 0;

                        // Copies in 1024-byte blocks until Read returns 0. Only count bytes of
                        // each block are written, so a short last block adds no padding.
                        while ((count = stream.Read(buffer, 0, 1024)) > 0)
                            isolatedStorageFileStream.Write(buffer, 0, count);
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Finds the shelf book whose WebClientCover is the sender, saves the image under that
        /// book's .jpg name and reloads its cover. If no book matches, the image is dropped.
        /// </summary>
        private void webClient_CoverDownloadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null) return;

                Book tempBook = null;
                if(BookList.DataCollection != null)
                {
                    // The loop does not stop at a match, so if several books hold the same
                    // WebClient, the last one wins.
                    foreach(Book book in BookList.DataCollection)
                    {
                        if(book.WebClientCover == sender as WebClient)
                        {
                            tempBook = book;
                        }
                    }
                }

                if (null != tempBook)
                {
                    string fileName = tempBook.BookFileName.Replace(".ebk3", ".jpg");
                    Stream stream = e.Result;
                    using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (isolatedStorageFile.FileExists(fileName))
                            isolatedStorageFile.DeleteFile(fileName);

                        byte[] buffer = new byte[1024];

                        using (IsolatedStorageFileStream isolatedStorageFileStream = isolatedStorageFile.OpenFile(fileName, FileMode.CreateNew))
                        {
                            int count = 0;

                            while ((count = stream.Read(buffer, 0, 1024)) > 0)
                                isolatedStorageFileStream.Write(buffer, 0, count);
                        }
                    }

                    tempBook.LoadCover();
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Reply to a whole-book request. Result "login" shows the server message, "charging" and
        /// "free" go to ChargingDown and FreeDown, and any other value does nothing.
        /// </summary>
        private void downWebClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            string content = "";
            // A network error ends the flow with a retry message and the overlay hidden.
            if (e.Error != null)
            {
                MessageBox.Show("网络错误，请重试。");
                canvas1.Visibility = Visibility.Collapsed;
                ProgBar.Visibility = Visibility.Collapsed;
                isDownChapter = true;
                return;
            }

            content = e.Result;
            if (content.Length == 0)
            {
                return;
            }
            JsonResult result = JsonConvert.DeserializeObject<JsonResult>(content);
            switch (result.Result)
            { 
                case "login":
                    canvas1.Visibility = Visibility.Collapsed;
                    ProgBar.Visibility = Visibility.Collapsed;
                    JsonRSPLogin loginReply = JsonConvert.DeserializeObject<JsonRSPLogin>(content);
                    MessageBox.Show(loginReply.Data.Message);
                    break;
                case "charging": ChargingDown(content); break;
                case "free": FreeDown(content); break;
            }
        }

        /// <summary>
        /// Fetches one chapter from bookUrl, appends it to the ebk3 file bookName with
        /// EBK3AppendChap, then opens the reader at chapterIndex. bookName is a file name that must
        /// already exist in storage, either the shelf book or the head saved in DownLoad.
        /// </summary>
        private void downloadOneChapter(string bookName, string bookUrl)
        {
            WebClient downCWebClient = new WebClient();
            downCWebClient.OpenReadAsync(new Uri(bookUrl, UriKind.RelativeOrAbsolute));

            downCWebClient.OpenReadCompleted += new OpenReadCompletedEventHandler((object sender1, OpenReadCompletedEventArgs a) =>
            {
                if (a.Error != null)
                {
                    canvas1.Visibility = Visibility.Collapsed;
                    ProgBar.Visibility = Visibility.Collapsed;

                    isDownChapter = true;
                    MessageBox.Show("网络错误，请稍候重试。");
                    return;
                }

                Stream stream = a.Result;
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                Ebk3Open ebk3Open = new Ebk3Open();
                try
                {
                    // Only the append is guarded. If it throws, the user sees a failure message
                    // and the reader is not opened.
                    ebk3Open.EBK3AppendChap(bookName, data);
                }
                catch (Exception ex)
                {
                    canvas1.Visibility = Visibility.Collapsed;
                    ProgBar.Visibility = Visibility.Collapsed;
                    isDownChapter = true;
                    MessageBox.Show("当前章节下载失败。");
                    return;
                }

                isDownChapter = true;
                // chapterIndex is the field set in DownLoad, read only when this reply arrives.
                toReadBook(bookName, chapterIndex);
            });
        }

        /// <summary>
        /// 打开书籍跳转到阅读器
        /// </summary>
        public void toReadBook(string fileName, int chapterIndex)
        {
            // Hands the file and chapter to CommonHelper.ReadBook, then navigates with
            // FromPage=WebBooks. The three-argument overload differs only in passing
            // FromPage=WebBooks1.
            canvas1.Visibility = Visibility.Collapsed;
            ProgBar.Visibility = Visibility.Collapsed;
            CommonHelper.ReadBook(fileName, chapterIndex);
            NavigationService.Navigate(new Uri("/View/BookReader.xaml?FromPage=WebBooks", UriKind.Relative));
        }

        /// <summary>
        /// 直接跳过来阅读
        /// </summary>
        /// <param name="book"></param>
        public void readBook(Book book)
        {
            canvas1.Visibility = Visibility.Collapsed;
            ProgBar.Visibility = Visibility.Collapsed;
            // Opens a shelf Book object directly, with FromPage=WebBooks1.
            CommonHelper.ReadBook(book);
            NavigationService.Navigate(new Uri("/View/BookReader.xaml?FromPage=WebBooks1", UriKind.Relative));
        }

        /// <summary>
        /// The third argument is not read.
        /// </summary>
        public void toReadBook(string fileName, int chapterIndex, string a)
        {
            canvas1.Visibility = Visibility.Collapsed;
            ProgBar.Visibility = Visibility.Collapsed;
            CommonHelper.ReadBook(fileName, chapterIndex);
            NavigationService.Navigate(new Uri("/View/BookReader.xaml?FromPage=WebBooks1", UriKind.Relative));
        }

        /// <summary>
        /// Reply to a chapter request. It routes like downWebClient_DownloadStringCompleted but to
        /// the chapter handlers, and parse errors are caught here.
        /// </summary>
        private void downWebClient_DownloadoneChapter(object sender, DownloadStringCompletedEventArgs e)
        {
            string content = "";
            if (e.Error != null)
            {
                canvas1.Visibility = Visibility.Collapsed;
                ProgBar.Visibility = Visibility.Collapsed;

                isDownChapter = true;
                MessageBox.Show("网络错误，请稍候重试。");
                return;
            }
            else
            {
                content = e.Result;
                if (content.Length == 0)
                {
                    return;
                }

                try
                {
                    JsonResult result = JsonConvert.DeserializeObject<JsonResult>(content);
                    switch (result.Result)
                    {
                        case "login":
                            canvas1.Visibility = Visibility.Collapsed;
                            ProgBar.Visibility = Visibility.Collapsed;
                            isDownChapter = true;
                            JsonRSPLogin loginReply = JsonConvert.DeserializeObject<JsonRSPLogin>(content);
                            MessageBox.Show(loginReply.Data.Message);
                            break;
                        case "charging": ChargingDownChapter(content); break;
                        case "free": FreeDownChapter(content); break;
                    }
                }
                catch (Exception ex) { }
                
            }
        }

        /// <summary>
        /// Charged whole book. IsTip "1" asks with OK/Cancel and starts the download on OK, and "0"
        /// starts it at once. Any other value shows the server message and opens the recharge page
        /// on OK. Example: FileName "abc.ebk3" starts DownloadBook with name "abc", that file name,
        /// FileId, and the download URL plus AddParameters.
        /// </summary>
        private void ChargingDown(string content)
        {
            try
            {
                ChargingResult model = JsonConvert.DeserializeObject<ChargingResult>(content);
                if (model.Data.Charging.IsTip == "1")
                {
                    if (MessageBoxResult.OK == MessageBox.Show(model.Data.Charging.Message, CommonHelper.ToastTitle, MessageBoxButton.OKCancel))
                    {
                        canvas1.Visibility = Visibility.Collapsed;
                        ProgBar.Visibility = Visibility.Collapsed;

                        isDownChapter = true;
                        CommonHelper.Toast(CommonHelper.ToastTitle, "当前书籍正在下载。");
                        db.BookStartDownload(mJsonDownloadREQ.Data.FileName.Replace(".ebk3", ""), mJsonDownloadREQ.Data.FileName, mJsonDownloadREQ.Data.FileId,
                                                model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);
                    }
                    else
                    {
                        canvas1.Visibility = Visibility.Collapsed;
                        ProgBar.Visibility = Visibility.Collapsed;

                        isDownChapter = true;
                        return;
                    }
                }
                else if (model.Data.Charging.IsTip == "0")
                {
                    canvas1.Visibility = Visibility.Collapsed;
                    ProgBar.Visibility = Visibility.Collapsed;

                    isDownChapter = true;
                    CommonHelper.Toast(CommonHelper.ToastTitle, "当前书籍正在下载。");
                    db.BookStartDownload(mJsonDownloadREQ.Data.FileName.Replace(".ebk3", ""), mJsonDownloadREQ.Data.FileName, mJsonDownloadREQ.Data.FileId,
                                            model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);
                }
                else
                {
                    if (MessageBoxResult.OK == MessageBox.Show(model.Data.Charging.Message))
                    {
                        webBrowser1.Navigate(new Uri(CommonHelper.galdaLioUrl +"/zybook/u/p/recharging.php?&action=cardpay&key=3R" + CommonHelper.AddParameters));
                    }
                    canvas1.Visibility = Visibility.Collapsed;
                    ProgBar.Visibility = Visibility.Collapsed;
                    isDownChapter = true;
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Charged chapter. After consent (IsTip "1" and OK) or without asking (IsTip "0"), the
        /// chapter is prepared and fetched. The download URL is kept in
        /// CommonHelper.CurrentTempDownUrl, and a Book at 100 percent is put at the top of the
        /// shelf if none has that file name. The chapter is then fetched with downloadOneChapter.
        /// </summary>
        private void ChargingDownChapter(string content)
        {
            try
            {
                ChargingResult model = JsonConvert.DeserializeObject<ChargingResult>(content);

                if (model.Data.Charging.IsTip == "1")
                {
                    if (MessageBoxResult.OK == MessageBox.Show(model.Data.Charging.Message, CommonHelper.ToastTitle, MessageBoxButton.OKCancel))
                    {
                        isDownChapter = true;
                        // CurrentTempDownUrl keeps the URL without AddParameters; only the request
                        // below adds them.
                        CommonHelper.CurrentTempDownUrl = model.Data.DownloadInfo.DownloadUrl;

                        Book tempBook = new Book(mJsonDownloadREQ.Data.FileName.Replace(".ebk3", ""), mJsonDownloadREQ.Data.FileName);
                        tempBook.BookId = (uint)int.Parse(mJsonDownloadREQ.Data.FileId);
                        tempBook.DownloadPercent = 100;
                        tempBook.UpdateImageVisibility = Visibility.Visible;

                        // Only this branch stores the new BookInfo in CurrentBookInfo.bookinfo;
                        // the IsTip "0" branch keeps it in a local.
                        CurrentBookInfo.bookinfo = bio.CreateInfo(tempBook.BookFileName, (int)tempBook.BookId);
                        string bookflieName = CurrentBookInfo.bookinfo.FileName;
                        try
                        {
                            if (CurrentBookInfo.bookinfo.FileName != null)
                            {
                                // The shelf check uses the file name from the created info, so a
                                // repeated request for the same book does not add a second entry.
                                if (BookList.DataCollection.Where(o => o.BookFileName == bookflieName).Count() == 0)
                                {
                                    BookList.DataCollection.Insert(0, tempBook);
                                }
                            }
                        }
                        catch (Exception e) { }

                        // The chapter is appended to the head file saved in DownLoad, and the
                        // reader opens when that finishes.
                        downloadOneChapter(mJsonDownloadREQ.Data.FileName, model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);
                    }
                    else
                    {
                        canvas1.Visibility = Visibility.Collapsed;
                        ProgBar.Visibility = Visibility.Collapsed;
                        isDownChapter = true;
                        // 未在书架上的书只有在线阅读刚下载的书头，不读则删除
                        if (BookList.DataCollection.Where(o => o.BookFileName == mJsonDownloadREQ.Data.FileName).Count() == 0)
                            ProFileHelp.deleteBook(mJsonDownloadREQ.Data.FileName);
                        return;
                    }
                }
                else if (model.Data.Charging.IsTip == "0")
                {
                    CommonHelper.CurrentTempDownUrl = model.Data.DownloadInfo.DownloadUrl;

                    Book tempBook = new Book(mJsonDownloadREQ.Data.FileName.Replace(".ebk3", ""), mJsonDownloadREQ.Data.FileName);
                    tempBook.BookId = (uint)int.Parse(mJsonDownloadREQ.Data.FileId);
                    tempBook.DownloadPercent = 100;
                    tempBook.UpdateImageVisibility = Visibility.Visible;

                    

                    BookInfo info = bio.CreateInfo(tempBook.BookFileName, (int)tempBook.BookId);

                    try
                    {

                        if (info.FileName != null)
                        {
                            if (BookList.DataCollection.Where(o => o.BookFileName == info.FileName).Count() == 0)
                            {
                                BookList.DataCollection.Insert(0, tempBook);
                            }
                        }
                    }
                    catch (Exception e) { }

                    // Same fetch as the consent branch. isDownChapter is set just after the
                    // request starts, not when it ends.
                    downloadOneChapter(mJsonDownloadREQ.Data.FileName, model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);

                    isDownChapter = true;
                }
                else
                {
                    // Any other IsTip: the server message is shown and OK opens the recharge page.
                    // A head file for a book not on the shelf is removed, as in the cancel branch.
                    if (MessageBoxResult.OK == MessageBox.Show(model.Data.Charging.Message))
                    {
                        webBrowser1.Navigate(new Uri(CommonHelper.galdaLioUrl +"/zybook/u/p/recharging.php?&action=cardpay&key=3R" + CommonHelper.AddParameters));
                    }
                    canvas1.Visibility = Visibility.Collapsed;
                    ProgBar.Visibility = Visibility.Collapsed;
                    isDownChapter = true;
                    // 未在书架上的书只有在线阅读刚下载的书头，不读则删除
                    if (BookList.DataCollection.Where(o => o.BookFileName == mJsonDownloadREQ.Data.FileName).Count() == 0)
                        ProFileHelp.deleteBook(mJsonDownloadREQ.Data.FileName);
                }
            }
            catch (Exception ex)
            { }
        }
       
        /// <summary>
        /// Free whole book: IsTip "1" asks first, and any other value starts at once. It uses a new
        /// DownloadBook instead of the db field and passes the download URL as returned, without
        /// AddParameters.
        /// </summary>
        private void FreeDown(string content)
        {
            try
            {
                DownloadBook db = new DownloadBook();
                FreeResult model = JsonConvert.DeserializeObject<FreeResult>(content);
                if (model.Data.Free.IsTip == "1")
                {
                    if (MessageBoxResult.OK == MessageBox.Show(model.Data.Free.Message, CommonHelper.ToastTitle, MessageBoxButton.OKCancel))
                    {
                        canvas1.Visibility = Visibility.Collapsed;
                        ProgBar.Visibility = Visibility.Collapsed;

                        isDownChapter = true;
                        CommonHelper.Toast(CommonHelper.ToastTitle, "当前书籍正在下载。");
                        db.BookStartDownload(mJsonDownloadREQ.Data.FileName.Replace(".ebk3", ""), mJsonDownloadREQ.Data.FileName,
                                        mJsonDownloadREQ.Data.FileId, model.Data.DownloadInfo.DownloadUrl);
                    }
                    else
                    {
                        canvas1.Visibility = Visibility.Collapsed;
                        ProgBar.Visibility = Visibility.Collapsed;

                        isDownChapter = true;
                        return;
                    }
                }
                else
                {
                    canvas1.Visibility = Visibility.Collapsed;
                    ProgBar.Visibility = Visibility.Collapsed;

                    isDownChapter = true;
                    CommonHelper.Toast(CommonHelper.ToastTitle, "当前书籍正在下载。");
                    db.BookStartDownload(mJsonDownloadREQ.Data.FileName.Replace(".ebk3", ""), mJsonDownloadREQ.Data.FileName, 
                                    mJsonDownloadREQ.Data.FileId, model.Data.DownloadInfo.DownloadUrl);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Free chapter: fetched with downloadOneChapter after consent or at once. Unlike
        /// ChargingDownChapter it adds no Book to the shelf. On the consent path, isDownChapter is
        /// reset by downloadOneChapter's callback.
        /// </summary>
        private void FreeDownChapter(string content)
        {
            try
            {
                FreeResult model = JsonConvert.DeserializeObject<FreeResult>(content);
                if (model.Data.Free.IsTip == "1")
                {
                    if (MessageBoxResult.OK == MessageBox.Show(model.Data.Free.Message, CommonHelper.ToastTitle, MessageBoxButton.OKCancel))
                    {
                        CommonHelper.CurrentTempDownUrl = model.Data.DownloadInfo.DownloadUrl;
                        downloadOneChapter(mJsonDownloadREQ.Data.FileName, model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);
                    }
                    else
                    {
                        canvas1.Visibility = Visibility.Collapsed;
                        ProgBar.Visibility = Visibility.Collapsed;
                        isDownChapter = true;
                        // 未在书架上的书只有在线阅读刚下载的书头，不读则删除
                        if (BookList.DataCollection.Where(o => o.BookFileName == mJsonDownloadREQ.Data.FileName).Count() == 0)
                            ProFileHelp.deleteBook(mJsonDownloadREQ.Data.FileName);
                        return;
                    }
                }
                else
                {
                    isDownChapter = true;
                    CommonHelper.CurrentTempDownUrl = model.Data.DownloadInfo.DownloadUrl;
                    downloadOneChapter(mJsonDownloadREQ.Data.FileName, model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// The page supplies the full login URL, and loginClient_DownloadStringCompleted handles
        /// the reply.
        /// </summary>
        private void Login(string content)
        {
            try
            {
                LoginAction model = JsonConvert.DeserializeObject<LoginAction>(content);
                String loginurl = model.Data.Url;
                WebClient loginClient = new WebClient();
                loginClient.DownloadStringAsync(new Uri(loginurl));
                loginClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(loginClient_DownloadStringCompleted);
            }
            catch (Exception ex)
            {}
        }

        private void loginClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    MessageBox.Show("网络错误，请稍候重试。");
                    return;
                }
                LoginReslut model = JsonConvert.DeserializeObject<LoginReslut>(e.Result);
                // Flag "Y" means success; any other value only shows the server message.
                if (model.Data.Flag == "Y")
                {
                    // History is cleared before the new page loads, so the back stack no longer
                    // leads to the login pages and the personal page becomes its root.
                    ClearHistory();
                    // Credentials are saved as in peopleone's registration. The file gets rgt and
                    // then the name on separate lines, and the settings keys rgt and LoginName are
                    // replaced by Remove then Add.
                    ProFileHelp.createFile("userName.dat", model.Data.registerType + "\r\n" + model.Data.UserName); 

                    IsolatedStorageSettings _appseting1 = IsolatedStorageSettings.ApplicationSettings;
                    if (_appseting1.Contains("rgt"))
                        _appseting1.Remove("rgt");
                    _appseting1.Add("rgt", model.Data.registerType);

                    if (_appseting1.Contains("LoginName"))
                        _appseting1.Remove("LoginName");
                    _appseting1.Add("LoginName", model.Data.UserName);
                    _appseting1.Save();
                    CommonHelper.LoginName = model.Data.UserName;
                    CommonHelper.rgt = model.Data.registerType;
                    CommonHelper.IsLogin = true;
                    webBrowser1.Navigate(new Uri(CommonHelper.IndividualUrl +
                        CommonHelper.AddParameters));

                    // history is the same stack as historyUsr and was just emptied, so the button
                    // is disabled here. The next Navigated keeps it empty because the current URL
                    // is null.
                    if (history.Count < 2)
                    {
                        ApplicationBarIconButton backButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                        backButton.IsEnabled = false;
                    }
                }
                else
                {
                    MessageBox.Show(model.Data.Message);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Type "1" shows an OK/Cancel box and returns true on OK. Other types show a plain message
        /// and return false, as does a parse failure.
        /// </summary>
        private Boolean ShowPageMsg(string content)
        {
            try
            {
                PageMsg model = JsonConvert.DeserializeObject<PageMsg>(content);
                if (model.Data.Type == "1")
                    return MessageBox.Show(model.Data.Message, model.Data.Title, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
                else
                {
                    MessageBox.Show(model.Data.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// There is no try here: a parse or Uri error goes up to the catch in
        /// webBrowser1_ScriptNotify.
        /// </summary>
        private void Register(string content)
        {
            RegisterAction jsonAction = JsonConvert.DeserializeObject<RegisterAction>(content);
            String registerurl = jsonAction.Data.CheckUrl;
            WebClient registerClient = new WebClient();
            registerClient.DownloadStringAsync(new Uri(registerurl));
            registerClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(registerAction_DownloadStringCompleted);
        }

        private void registerAction_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    MessageBox.Show("网络错误，请稍候重试。");
                    return;
                }
                RegisterResult model = JsonConvert.DeserializeObject<RegisterResult>(e.Result);
                if (model.Data.Flag == "Y")
                {
                    ProFileHelp.createFile("userName.dat", model.Data.registerType + "\r\n" + model.Data.UserName);
                    // The indexer adds or replaces a key, so no Remove is needed. rgt is written
                    // to the setting and to CommonHelper.rgt in one chained assignment.
                    IsolatedStorageSettings.ApplicationSettings["rgt"] = CommonHelper.rgt = model.Data.registerType;
                    IsolatedStorageSettings.ApplicationSettings["LoginName"] = model.Data.UserName;
                    IsolatedStorageSettings.ApplicationSettings.Save();
                    CommonHelper.LoginName = model.Data.UserName;
                    CommonHelper.IsLogin = true;
                }
                // The message and the move to the user-info page happen whatever the flag, so a
                // failed registration also lands there.
                MessageBox.Show(model.Data.Message);

                webBrowser1.Navigate(new Uri(CommonHelper.UserInfoUrl +CommonHelper.AddParameters));
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Changes only in-memory state; LoginName becomes an empty string, not null. The settings
        /// and userName.dat still hold the name, and peopleone reloads LoginName from the settings
        /// on its next call.
        /// </summary>
        private void Logout()
        {
            CommonHelper.IsLogin = false;
            CommonHelper.LoginName = "";

            webBrowser1.Navigate(new Uri(CommonHelper.LoginUrl + CommonHelper.AddParameters));
        }

        private void Collect(string content)
        {
            try
            {
                // Collecting needs CommonHelper.IsLogin, which a successful login or registration
                // sets and Logout clears.
                if (CommonHelper.IsLogin)
                {
                    WebClient collectClient = new WebClient();
                    CollectAction model = JsonConvert.DeserializeObject<CollectAction>(content);
                    collectClient.DownloadStringAsync(new Uri(model.Data.Url + CommonHelper.AddParameters));
                    collectClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(
                       (object s, DownloadStringCompletedEventArgs e) =>
                       {
                           try
                           {
                               if (e.Error != null)
                               {
                                   MessageBox.Show("网络错误，请稍候重试。");
                                   return;
                               }

                               CollectResult result = JsonConvert.DeserializeObject<CollectResult>(e.Result);
                               MessageBox.Show(result.Data.Message);
                               // On success the current page is reloaded through Refresh so it
                               // shows the new state.
                               if (result.Data.Flag == "Y")
                                   Refresh();
                           }
                           catch (Exception ex)
                           {

                           }
                       }
                   );
                }
                else
                    MessageBox.Show("请先登录后再进行收藏。", CommonHelper.ToastTitle, MessageBoxButton.OK);
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Overload for the page's recharge action; the parameterless Recharge opens the recharge
        /// page instead. The URL from the page is requested without AddParameters.
        /// </summary>
        private void Recharge(string content)
        {
            try
            {
                RechargeAction result = JsonConvert.DeserializeObject<RechargeAction>(content);
                if (result != null && result.Data.Url != null)
                {
                    WebClient webClient1 = new WebClient();
                    webClient1.DownloadStringAsync(new Uri(result.Data.Url));
                    webClient1.DownloadStringCompleted += new DownloadStringCompletedEventHandler((object s, DownloadStringCompletedEventArgs e) =>
                        {
                            try
                            {
                                if (e.Error != null)
                                {
                                    MessageBox.Show("网络错误，请稍候重试。");
                                    return;
                                }
                                // Replies shorter than five characters are ignored without a
                                // message. The server message is shown only when Flag is "Y".
                                if (e.Result.Length < 5) return;
                                RechargeResult model = JsonConvert.DeserializeObject<RechargeResult>(e.Result);
                                if (model.Data.Flag == "Y")
                                    MessageBox.Show(model.Data.Message);
                            }
                            catch (Exception ex) { }
                        }
                      );
                }
            }
            catch (Exception ex) 
            {
            }
        }

        /// <summary>
        /// Reuses the recharge request and reply types. Unlike Recharge, it shows the server
        /// message whatever the flag and reports failures to the user.
        /// </summary>
        private void FindPassword(string content)
        {
            try
            {
                RechargeAction result = JsonConvert.DeserializeObject<RechargeAction>(content);
                if (result != null && result.Data.Url != null)
                {
                    WebClient webClient1 = new WebClient();
                    webClient1.DownloadStringAsync(new Uri(result.Data.Url));
                    webClient1.DownloadStringCompleted += new DownloadStringCompletedEventHandler((object s, DownloadStringCompletedEventArgs e) =>
                        {
                            try
                            {
                                if (e.Error != null)
                                {
                                    MessageBox.Show("网络错误，请稍候重试。");                                    
                                    return;
                                }
                                if (e.Result.Length < 5) return;
                                RechargeResult model = JsonConvert.DeserializeObject<RechargeResult>(e.Result);
                                
                                    MessageBox.Show(model.Data.Message);
                            }
                            catch (Exception ex) 
                            {
                                MessageBox.Show("找回密码失败。");
                            }
                        }
                      );
                }
                else
                {
                    MessageBox.Show("找回密码失败,请重试。");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("找回密码失败。");
            }
        }

        /// <summary>
        /// On Flag "Y" the back stack is cleared and the browser opens RefreshUrl from the original
        /// action, so the edited page cannot be reached by back. Otherwise only the message is
        /// shown.
        /// </summary>
        private void ModifyUserInfo(string content)
        {
            try
            {
                ModifyUserInfoAction model = JsonConvert.DeserializeObject<ModifyUserInfoAction>(content);
                if (model != null && model.Data.Url != null)
                {
                    WebClient webClient1 = new WebClient();
                    webClient1.DownloadStringAsync(new Uri(model.Data.Url + CommonHelper.AddParameters));
                    webClient1.DownloadStringCompleted += new DownloadStringCompletedEventHandler((object s, DownloadStringCompletedEventArgs e) =>
                        {
                            try
                            {
                                if (e.Error != null)
                                {
                                    // Network errors and, below, replies under five characters end
                                    // silently, with no message.
                                    return;
                                }
                                if (e.Result.Length < 5) return;

                                ModifyUserInfoResult result = JsonConvert.DeserializeObject<ModifyUserInfoResult>(e.Result);
                                if (result.Data.Flag == "Y")
                                {
                                    MessageBox.Show(result.Data.Message);
                                    ClearHistory();
                                    webBrowser1.Navigate(new Uri(model.Data.RefreshUrl + CommonHelper.AddParameters));
                                }
                                else
                                {
                                    MessageBox.Show(result.Data.Message);
                                }
                            }
                            catch (Exception ex) { }
                        }
                        );
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Password changes use the same request and reply shape as profile changes.
        /// </summary>
        private void ChangePwd(string content)
        {
            ModifyUserInfo(content);
        }

        private void HssCollect(string content){}

        /// <summary>
        /// Requests the check URL with AddParameters and shows the server message. Null, empty and
        /// under-five-character replies are ignored.
        /// </summary>
        private void CheckCode(string content)
        {
            try
            {
                CheckCodeAction result = JsonConvert.DeserializeObject<CheckCodeAction>(content);
                if (result != null && result.Data.Url != null)
                {
                    WebClient webClient1 = new WebClient();
                    webClient1.DownloadStringAsync(new Uri(result.Data.Url + CommonHelper.AddParameters));
                    webClient1.DownloadStringCompleted += new DownloadStringCompletedEventHandler((object s, DownloadStringCompletedEventArgs e) =>
                        {
                            try
                            {
                                if (e.Error != null)
                                {
                                    MessageBox.Show("网络错误，请稍候重试。");
                                    return;
                                }
                                if (e.Result == null) return;
                                if (e.Result == "") return;
                                if (e.Result.Length < 5) return;
                                CheckCodeResult model = JsonConvert.DeserializeObject<CheckCodeResult>(e.Result);

                                MessageBox.Show(model.Data.Message);
                            }
                            catch (Exception ex) { }
                        }
                      );
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// The app-bar handlers reuse the same navigation helpers as OnNavigatedTo.
        /// </summary>
        private void sellwell_Click(object sender, EventArgs e)
        {
            sellWhell();
        }

        private void Classification_Click(object sender, EventArgs e)
        {
            ShowClassification();
        }

        private void people_Click(object sender, EventArgs e)
        {
            peopleone();
        }

        private void Ranking_Click(object sender, EventArgs e)
        {
            ShowRanking();
        }

        /// <summary>
        /// Classification and ranking read only the static CommonHelper URL and its fallback;
        /// unlike the start pages, they do not consult the settings store.
        /// </summary>
        private void ShowClassification()
        {
            if (CommonHelper.ClassificationUrl != null)
                webBrowser1.Navigate(new Uri(CommonHelper.ClassificationUrl + CommonHelper.AddParameters));
            else
                webBrowser1.Navigate(new Uri(CommonHelper.Classification + CommonHelper.AddParameters));
        }

        private void ShowRanking()
        {
            if (CommonHelper.RankingUrl != null)
                webBrowser1.Navigate(new Uri(CommonHelper.RankingUrl + CommonHelper.AddParameters));
            else
                webBrowser1.Navigate(new Uri(CommonHelper.Ranking + CommonHelper.AddParameters));
        }
    }
}
