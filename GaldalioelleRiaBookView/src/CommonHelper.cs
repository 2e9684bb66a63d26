/*
 * Static helpers shared by the reader's pages. Parameters builds the tracking query string from a
 * persistent user id, fixed values and the stored login. The URL properties join endpoint paths
 * onto galdaLioUrl. The ReadBook overloads load a book into CurrentBookInfo together with the
 * stored brightness and font size, and the remaining methods show progress and toast UI.
 * Parameters caches the user id, rgt and LoginName in static fields. It may also start an
 * asynchronous registration whose reply fills those fields for later calls.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// Almost every member is static, so the login values, cached id and URL fields set here are
    /// seen by every caller for the whole life of the app.
    /// </summary>
    public class CommonHelper
    {
      /// <summary>
      /// Registration type paired with LoginName. Parameters appends the pair only when both are
      /// non-null. It fills them from settings, then from "userName.dat", then from the
      /// registration reply.
      /// </summary>
      public  static string rgt { get; set; }
      /// <summary>
      /// A single indicator reused by every Loading call, so each call replaces the message set by
      /// the one before.
      /// </summary>
      static ProgressIndicator prog = new ProgressIndicator();
      public static string LoginName { get; set; }
      /// <summary>
      /// Checked before a registration request is started. The completion handler clears it first,
      /// whether the request succeeded or failed.
      /// </summary>
      static bool isRegistering; //自动注册的请求未返回
      /// <summary>
      /// Backing fields for the URL properties further down. They start as null and hold only what
      /// callers assign.
      /// </summary>
      static string  sellWellUrlValue;
      static string  womanUrlValue;
      static string  manUrlValue;
      static string  individualUrlValue;
      static string  searchUrlValue;
      static string  sellWellUrlPicValue;
      static string  womanUrlPicValue;
      static string  manUrlPicValue;
      static string  individualUrlPicValue;
      static string  classificationUrlValue;
      static string  rankingUrlValue;
      
        #region Properties

        /// <summary>
        /// 获取参数拼接
        /// </summary>
        public static string userIdString = "";

        /// <summary>
        /// Builds the tracking query string, starting with "&amp;", ready to append after an
        /// existing query. The user id is created once and stored in "elleRiaUserId.dat". If no
        /// login is stored, an auto-registration request is started in the background.
        /// </summary>
        public static string Parameters
        {
            get
            {
                // Because the result begins with "&", callers append it to a URL that already has
                // a query, e.g. URL + Parameters gives
                // "...book.php?key=4B4_2&random=1&startmark=1&...".
                StringBuilder Parameters = new StringBuilder();
                // One store handle serves both the user id file and "userName.dat" in this getter.
                IsolatedStorageFile YunSetting = IsolatedStorageFile.GetUserStoreForApplication();

                //随机数
                Parameters.Append("&random=1");

                //启动标识 用于区分启动和访问
                Parameters.Append("&startmark=1");

                //生成USERID,为了方便统计启动，所以USERID不能重复
                string Parameters_userId;
                // A cached id shorter than 10 characters counts as missing, so the id file is read
                // on each call until a valid id is held in memory.
                if (userIdString.Length < 10)
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(YunSetting.OpenFile("elleRiaUserId.dat", FileMode.Open, FileAccess.Read)))
                        {
                            // ReadLine returns null on an empty file. The ?? keeps userIdString
                            // non-null so the Length checks never throw.
                            userIdString = reader.ReadLine() ?? "";
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                if (userIdString.Length < 10)
                {
                    // The new id is 8 digits from the "yyMMddhh" format (12-hour clock) plus a
                    // random number in 100000–999998. That gives 14 characters, enough to pass the
                    // length-10 check on later calls.
                    userIdString = System.DateTime.Now.ToString("yyMMddhh") + new Random().Next(100000, 999999);
                    try
                    {
                        // FileMode.Create overwrites a short or empty id file. If the write fails,
                        // the id lives only in memory and a new one is generated on the next
                        // launch.
                        StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream
             ("elleRiaUserId.dat", FileMode.Create, YunSetting));
                        writer.WriteLine(userIdString);
                        writer.Close();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                Parameters_userId = "&p1=" + userIdString;

                Parameters.Append(Parameters_userId);

                //渠道ID
                Parameters.Append("&p2=110002");

                //IOSP,国家id
                Parameters.Append("&p3=5000");

                //CID
                Parameters.Append("&p4=501626");

                //模式
                Parameters.Append("&p5=12");

                //位或值，功能点亮比例
                Parameters.Append("&p6=BABABABABABABABABABA");

                //功能点亮列表
                Parameters.Append("&p7=JJAABJHCAHGGAEB");

                //切换编号（控制第三方联运的切换能力）
                Parameters.Append("&p8=");

                //应用版本号
                Parameters.Append("&p9=2");

                //应用版本
                Parameters.Append("&p10=48");

                //发布编号 固定120217
                Parameters.Append("&p15=120217");

                //手机型号
                Parameters.Append("&p16=HD7");

                //应用名字
                Parameters.Append("&p19=palmreader_wp7_1.0.0");

                //增创渠道号 渠道给
                Parameters.Append("&p20=");

                //软件类型
                Parameters.Append("&p21=1");

                //获取账户信息
                if (LoginName == "" || LoginName == null)
                {
                    // Settings are tried first. "userName.dat" is read only when either value is
                    // still null afterwards.
                    try
                    {
                        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                        if (settings.Contains("rgt"))
                            rgt = settings["rgt"].ToString();
                        if (settings.Contains("LoginName"))
                            LoginName = settings["LoginName"].ToString();
                    }
                    catch (Exception ex)
                    {
                      
                    }

                    // The file holds rgt on its first line and LoginName on its second. This is
                    // the order the registration handler writes through createFile.
                    if (LoginName == null || rgt == null)
                    {
                        try
                        {
                            using (StreamReader reader = new StreamReader(YunSetting.OpenFile("userName.dat", FileMode.Open, FileAccess.Read)))
                            {
                                rgt = reader.ReadLine();
                                LoginName = reader.ReadLine();
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // The download is asynchronous, so values from this registration only appear
                    // in the strings built by later calls, never in this one. While a request is
                    // out, no second one is started.
                    if ((LoginName == null || rgt == null) && !isRegistering)
                    {
                        try
                        {
                            WebClient client = new WebClient();
                            client.DownloadStringAsync(new System.Uri(galdaLioUrl + "/zybook/u/p/register.php?action=autoRegisterByLoginName"));
                            isRegistering = true;
                            client.DownloadStringCompleted += (sender, e) =>
                            {
                                isRegistering = false;
                                try
                                {
                                    if (e.Error != null)
                                    {
                                        return;
                                    }
                                    // The JSON reply is mapped to the type named LoginName. Its
                                    // data.registertype and data.UserName become rgt and
                                    // LoginName.
                                    LoginName post = JsonConvert.DeserializeObject<LoginName>(e.Result);
                                    if (post == null) return;

                                    // The in-memory values are set before anything is saved, so
                                    // later Parameters calls include usr and rgt even if the
                                    // saving below throws.
                                    rgt = post.data.registertype;
                                    LoginName = post.data.UserName;

                                    // The two values are separated by "\r\n", giving the two-line
                                    // layout the fallback reader above expects.
                                    ProFileHelp.createFile("userName.dat", rgt + "\r\n" + LoginName);

                                    IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                                    // Each key is removed before Add, because Add throws when the
                                    // key already exists.
                                    if (settings.Contains("rgt"))
                                        settings.Remove("rgt");
                                    settings.Add("rgt", rgt);
                                    if (settings.Contains("LoginName"))
                                        settings.Remove("LoginName");
                                    settings.Add("LoginName", LoginName);
                                    // Save writes the settings to storage now rather than waiting
                                    // for the app to close.
                                    settings.Save();
                                }
                                catch (Exception ex)
                                {
                                }
                            };
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }


                // Only a complete pair is appended. An empty LoginName still counts as present
                // here, even though the branch above treats "" as missing.
                if (LoginName != null && rgt != null)
                    Parameters.Append("&usr=" + LoginName + "&rgt=" + rgt);

                //判断是启动还是访问
                Parameters.Append("&endmark=1");

                //随机生成防重复字符
                Random r = new Random();
                // Next(100000, 1000000) yields six digits, from 100000 to 999999, so each built
                // string ends differently.
                Parameters.Append("&zhuangy=" + r.Next(100000, 1000000));


                return Parameters.ToString();
            }
        }

        public static string AddParameters
        {
            get
            {
                // Every "?" becomes "&". The built string contains "?" only if LoginName or rgt
                // does, so normally the result equals Parameters.
                return Parameters.Replace("?", "&");
            }
        }

        public static bool IsLogin
        {
            get
            {
                // The flag is kept in isolated storage under "IsLogin". Each get reads it and each
                // set writes it through.
                return IsolatedStorageHelper.GetObject<bool>("IsLogin");
            }
            set
            {
                IsolatedStorageHelper.SaveObject<bool>("IsLogin", value);
            }
        }

        public static string LoginUrl
        {
            get
            {
                // Same endpoint Parameters calls for auto-registration.
                return galdaLioUrl + "/zybook/u/p/register.php?action=autoRegisterByLoginName";
            }
        }

        public static string UserInfoUrl
        {
            get
            {
                return galdaLioUrl + "/zybook/u/p/user.php?key=1U1";
            }
        }

        public static string URL
        {
            get
            {
                return galdaLioUrl + "/zybook/u/p/book.php?key=4B4_2";
            }
        }

        public static string Search
        {
            get
            {
                return galdaLioUrl + "/zybook/u/p/search.php?key=1S1";
            }
        }
        /// <summary>
        /// This and EBK3ChapUrl use fixed hosts rather than galdaLioUrl, so changing galdaLioUrl
        /// does not move them. The same holds for the GetchapterCnt host.
        /// </summary>
        public static string EBK3HeadUrl
        {
            get
            {
                return "http://mobi.bookcloud.example/r/download?type=3";
            }
        }

        public static string EBK3ChapUrl
        {
            get
            {
                return "http://chapters.bookcloud.example/c/?rt=3&key=4C";
            }
        }
        public static string SellWell
        {
            get
            {
                return galdaLioUrl + "/zybook/u/p/book.php?key=4B100";
            }
        }

        public static string Woman
        {
            get
            {
                return galdaLioUrl + "/zybook/u/p/book.php?key=4B101";
            }
        }

        public static string Man
        {
            get
            {
                return galdaLioUrl + "/zybook/u/p/book.php?key=4B4";
            }
        }

        public static string Individual
        {
            get
            {
                return galdaLioUrl + "/zybook/u/p/book.php?zybook/u/p/user.php?key=1U1";
            }
        }

        public static string Classification
        {
            get
            {
                return galdaLioUrl + "/zybook/u/p/book.php?key=1K1";

            }
        }

        public static string Ranking
        {
            get
            {
                return galdaLioUrl + "/zybook/u/p/book.php?key=1P1";
            }
        }
        #endregion
        // 网址头
    public static string galdaLioUrl = "http://app.bookcloud.example";
        // 当前页面URL
        public static string CurrentPageURL = "";
        // 下载URL(临时用)
        public static string CurrentTempDownUrl = "";


        /// <summary>
        /// Plain wrappers over the backing fields above. They return null until a caller sets them.
        /// </summary>
        public static string sellWellUrl { get => sellWellUrlValue; set => sellWellUrlValue = value; }

        public static string WomanUrl { get => womanUrlValue; set => womanUrlValue = value; }

        public static string ManUrl { get => manUrlValue; set => manUrlValue = value; }

        public static string IndividualUrl { get => individualUrlValue; set => individualUrlValue = value; }

        public static string searchUrl { get => searchUrlValue; set => searchUrlValue = value; }

        public static string sellWellUrlPic { get => sellWellUrlPicValue; set => sellWellUrlPicValue = value; }

        public static string WomanUrlPic { get => womanUrlPicValue; set => womanUrlPicValue = value; }

        public static string ManUrlPic { get => manUrlPicValue; set => manUrlPicValue = value; }

        public static string IndividualUrlPic { get => individualUrlPicValue; set => individualUrlPicValue = value; }

        public static string ClassificationUrl { get => classificationUrlValue; set => classificationUrlValue = value; }

        public static string RankingUrl { get => rankingUrlValue; set => rankingUrlValue = value; }

        public void DownLoadBook(String url) {
        }
      public static bool ReadBook(Book book)
        {
            // Passes the book's BookFileName to the string overload.
            return ReadBook(book.BookFileName);
           
        }
        public static bool ReadBook(string bookFileName)
        {
            // Only ".txt" files, matched case-insensitively, are first read by TxtPageProvider.
            // Other extensions go straight to loading book info.
            if (System.IO.Path.GetExtension(bookFileName).ToLower() == ".txt")
                if (!TxtPageProvider.Read(bookFileName))
                {
                    // The message is queued on the UI dispatcher, so it can be shown even when
                    // ReadBook runs on another thread.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                        {
                            MessageBox.Show("文件过大，打开失败。");
                        });
                    return false;
                }


            //载入书籍信息
            BookInfoOpera BookInfoOpera = new BookInfoOpera();
            // A null result from LoadInfo makes CreateInfo build a new record, called with 0 as
            // its second argument.
            CurrentBookInfo.bookinfo = BookInfoOpera.LoadInfo(bookFileName);
            if (CurrentBookInfo.bookinfo == null)
            {
                CurrentBookInfo.bookinfo = BookInfoOpera.CreateInfo(bookFileName, 0);
            }
            //亮度
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("Brightness"))
            {
                IsolatedStorageSettings.ApplicationSettings["Brightness"] = 100;
                CurrentBookInfo.Brightness = 100; //默认值
            }
            else
            {
                CurrentBookInfo.Brightness = Convert.ToDouble(IsolatedStorageSettings.ApplicationSettings["Brightness"]);
            }
            //字体大小
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("FontSize"))
            {
                // Same pattern for font size: 25 is stored on first use and read back afterwards.
                IsolatedStorageSettings.ApplicationSettings["FontSize"] = 25;//默认值
                CurrentBookInfo.FontSize = 25; 
            }
            else
            {
                CurrentBookInfo.FontSize = Convert.ToDouble(IsolatedStorageSettings.ApplicationSettings["FontSize"]);
            }
         
            return true;
        }

        /// <summary>
        /// Opens at a given chapter. Unlike the overload above, it has no ".txt" check and no
        /// TxtPageProvider read. It also discards the book's loaded Chapters list.
        /// </summary>
        public static bool ReadBook(string bookFileName,int chapterIndex)
        {

            //载入书籍信息
            BookInfoOpera BookInfoOpera = new BookInfoOpera();
            CurrentBookInfo.bookinfo = BookInfoOpera.LoadInfo(bookFileName);
            if (CurrentBookInfo.bookinfo == null)
            {
                CurrentBookInfo.bookinfo = BookInfoOpera.CreateInfo(bookFileName, 0);
            }
            //设置到目标点
            CurrentBookInfo.bookinfo.CurrentChapterIndex = chapterIndex;
            // The offset is reset so reading begins at the start of the chosen chapter rather than
            // at the saved position.
            CurrentBookInfo.bookinfo.CurrentCharacterOffset = 0;
            CurrentBookInfo.bookinfo.Chapters.Clear();

            //亮度
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("Brightness"))
            {
                IsolatedStorageSettings.ApplicationSettings["Brightness"] = 100;
                CurrentBookInfo.Brightness = 100; //默认值
            }
            else
            {
                CurrentBookInfo.Brightness = Convert.ToDouble(IsolatedStorageSettings.ApplicationSettings["Brightness"]);
            }
            //字体大小
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("FontSize"))
            {
                IsolatedStorageSettings.ApplicationSettings["FontSize"] = 25;//默认值
                CurrentBookInfo.FontSize = 25; 
            }
            else
            {
                CurrentBookInfo.FontSize = Convert.ToDouble(IsolatedStorageSettings.ApplicationSettings["FontSize"]);
            }
         
            return true;
        }
        public static void Loading(DependencyObject element, string message, bool b)
        {
            // Only the tray's visibility follows b. The shared indicator is always set visible and
            // indeterminate, and is given the message.
            SystemTray.SetIsVisible(element, b);
            SystemTray.SetOpacity(element, 0.7);
            prog.IsVisible = true;
            prog.IsIndeterminate = true;
            prog.Text = message;
            SystemTray.SetProgressIndicator(element, prog);
        }
        public static string ToastTitle = "提示：";
        public static void Toast(string title,string message)
        {
            // The first three Toast overloads share font size 25 and a -25 top margin. This one
            // and the handler variant hide after 2000 ms.
            ToastPrompt toast=new ToastPrompt();
            toast.Title = title;
            toast.Message = message;
            toast.FontSize = 25;
            toast.Margin = new Thickness(0, -25, 0, 0);
            toast.MillisecondsUntilHidden = 2000;
            toast.Show();
        }
        public static string MessageTile = "提示：";
        public static void Toast(string message,int milliseconds)
        {
            ToastPrompt toast = new ToastPrompt();
            // Uses MessageTile as the title, not ToastTitle.
            toast.Title = MessageTile;
            toast.Message = message;
            toast.FontSize = 25;
            toast.Margin = new Thickness(0, -25, 0, 0);
            toast.MillisecondsUntilHidden = milliseconds;
            toast.Show();
        }
        public static void Toast(string title, string message, EventHandler toast_Completed)
        {
            ToastPrompt toast = new ToastPrompt();
            toast.FontSize = 25;
            toast.Title = title;
            toast.Message = message;
            toast.Margin = new Thickness(0, -25, 0, 0);
            toast.MillisecondsUntilHidden = 2000;
            toast.Show();
            // The plain EventHandler is wrapped in the toast's generic Completed handler type and
            // subscribed after Show.
            toast.Completed += new EventHandler<PopUpEventArgs<string, PopUpResult>>(toast_Completed);
        }
        public static void Toast(string title, string message, Thickness margin)
        {
            // The toast is built on the UI dispatcher, so callers on background threads can use
            // it. Width 400 and font 28 apply only here.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
               {
                   ToastPrompt toast = new ToastPrompt();
                   toast.Title = title;
                   toast.Message = message;
                   toast.Margin = margin;
                   toast.Width = 400;
                   toast.FontSize = 28;
                   toast.MillisecondsUntilHidden = 2000;
                   toast.Show();
               });
        }
        /// <summary>
        /// 根据bookId获取章节总数
        /// </summary>
        /// <param name="bookId"></param>
        /// <returns></returns>
        public static int GetchapterCnt(int bookId)
        {
            WebClient client;
            int chapterCnt;
            chapterCnt = 0;

            // The request blocks the caller until DownloadString returns.
            string url = "http://mobi.bookcloud.example:15000/r/chaptersCount?bid=" + bookId;
            client = new WebClient();
            // 同步请求，返回前拿到章节数
            try
            {
                // The reply is parsed as XML, and the root's chapterCnt child is read as an int,
                // e.g. <r><chapterCnt>42</chapterCnt></r> gives 42. Only a WebException is turned
                // into 0; XML, missing-element and number-format errors propagate.
                chapterCnt = int.Parse(XElement.Parse(client.DownloadString(new Uri(url, UriKind.Absolute))).Element("chapterCnt").Value);
            }
            catch (WebException)
            {
                chapterCnt = 0;
            }
            
            return chapterCnt;
        }

    }
}
