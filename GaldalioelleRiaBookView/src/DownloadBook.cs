/*
 * Downloads book content and stores it in isolated storage, along with the app's section URLs,
 * book covers and single chapters. downJson fetches a configuration list and copies seven entry
 * URLs into CommonHelper fields and application settings. downOneChapter records its arguments in
 * instance fields, asks the server whether a chapter is login-gated, charged or free, and then
 * ChargingDown or FreeDownChapter passes the download URL on to downloadOneChapter, which appends
 * the chapter to the open ebk3 file. The two DownFile overloads stream a whole book into a file
 * and can resume it with an HTTP Range header, while BookPauseDownload stops them by clearing
 * mBook.DownloadState, which their read loops check on each pass. Cover downloads from DownFile
 * and BookStartDownload are matched back to their Book in webClient_CoverDownloadCompleted through
 * the Book.WebClientCover reference.
 */
using System;
using System.IO;
using System.Net;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Resources;
using Galdalio.elleRia.EBK3;
using Newtonsoft.Json;
using System.Linq;


namespace Galdalio.elleRia.BookView
{
    public class DownloadBook
    {
        /// <summary>
        /// Last deserialized configuration reply; downJson overwrites it on each successful
        /// response.
        /// </summary>
        private JsonUrl mJsonUrl;
        /// <summary>
        /// Runs asynchronously and reports nothing to the caller, so the CommonHelper URLs and
        /// settings change only when a usable reply arrives; every failure path leaves the previous
        /// values in place.
        /// </summary>
        public void downJson()
        {
            try
            {
                WebClient webClient = new WebClient();
                webClient.DownloadStringAsync(new Uri(CommonHelper.galdaLioUrl + "/zybook/u/p/api.php?Act=sysini&p2=110001"));
                webClient.DownloadStringCompleted += (sender, e) =>
                {
                    // Network errors, empty or very short bodies, and bodies containing the fixed
                    // server marker text are all dropped silently before any JSON parsing is
                    // attempted.
                    if (e.Error != null)
                    {
                        return;
                    }
                    if (e.Result == null || e.Result == "" || e.Result.Length < 10)
                    {
                        return;
                    }
                    if( e.Result.IndexOf("系统正在维护")>=0)
                    {
                        return;
                    }
                    try
                    {
                        // A parse failure is caught by the inner catch, so malformed JSON also
                        // leaves the stored URLs untouched.
                        mJsonUrl = JsonConvert.DeserializeObject<JsonUrl>(e.Result);
                        if (mJsonUrl == null)
                        {
                            return;
                        }
                        // The entries are read by position: index 0 feeds sellWellUrl, then
                        // WomanUrl, ManUrl, ClassificationUrl, RankingUrl, IndividualUrl and
                        // finally searchUrl at index 6.
                        if (mJsonUrl.Data.Items.Count > 0)
                        {
                            // Each key is removed before it is added because
                            // IsolatedStorageSettings.Add throws on a key that already exists; the
                            // value is both set in CommonHelper for this session and persisted for
                            // later launches.
                            IsolatedStorageSettings appSetting = IsolatedStorageSettings.ApplicationSettings;
                            CommonHelper.sellWellUrl = mJsonUrl.Data.Items[0].Url.ToString();
                            if (appSetting.Contains("sellWellUrl"))
                                appSetting.Remove("sellWellUrl");
                            appSetting.Add("sellWellUrl", CommonHelper.sellWellUrl);

                            CommonHelper.WomanUrl = mJsonUrl.Data.Items[1].Url.ToString();
                            if (appSetting.Contains("WomanUrl"))
                                appSetting.Remove("WomanUrl");
                            appSetting.Add("WomanUrl", CommonHelper.WomanUrl);

                            CommonHelper.ManUrl = mJsonUrl.Data.Items[2].Url.ToString();
                            if (appSetting.Contains("ManUrl"))
                                appSetting.Remove("ManUrl");
                            appSetting.Add("ManUrl", CommonHelper.ManUrl);

                            CommonHelper.ClassificationUrl = mJsonUrl.Data.Items[3].Url.ToString();
                            if (appSetting.Contains("ClassificationUrl"))
                                appSetting.Remove("ClassificationUrl");
                            appSetting.Add("ClassificationUrl", CommonHelper.ClassificationUrl);

                            CommonHelper.RankingUrl = mJsonUrl.Data.Items[4].Url.ToString();
                            if (appSetting.Contains("RankingUrl"))
                                appSetting.Remove("RankingUrl");
                            appSetting.Add("RankingUrl", CommonHelper.RankingUrl);

                            CommonHelper.IndividualUrl = mJsonUrl.Data.Items[5].Url.ToString();
                            if (appSetting.Contains("IndividualUrl"))
                                appSetting.Remove("IndividualUrl");
                            appSetting.Add("IndividualUrl", CommonHelper.IndividualUrl);

                            CommonHelper.searchUrl = mJsonUrl.Data.Items[6].Url.ToString();
                            if (appSetting.Contains("searchUrl"))
                                appSetting.Remove("searchUrl");
                            appSetting.Add("searchUrl", CommonHelper.searchUrl);

                        }


                    }
                    catch (Exception ex) { }
                };
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Writes the book info record once a DownFile download reaches 100 percent.
        /// </summary>
        BookInfoOpera bio = new BookInfoOpera();
        /// <summary>
        /// Callback run after a chapter has been appended, so the reader can reload its chapter
        /// list.
        /// </summary>
        private AllDel ReloadChapterDel;
        /// <summary>
        /// Callback that must close the reader's currently open ebk3 file before downloadOneChapter
        /// reopens and appends to it; when it is null, the chapter is not written and UI(false) is
        /// reported instead.
        /// </summary>
        private AllDel CloseEbk;


        /// <summary>
        /// Target file name for getOneChapter's completion handler, which rebuilds the output name
        /// from it by swapping ".head" for ".ebk3".
        /// </summary>
        string bookName = "";

        /// <summary>
        /// Status callback; every failure or cancel path in the chapter flow calls it with false.
        /// </summary>
        private ShowDel UI;
        /// <summary>
        /// Book most recently created by BookStartDownload; its queued thread, the dictionary entry
        /// and the cover download all refer to this instance.
        /// </summary>
        Book mTBook;

        /// <summary>
        /// When false, the chapter flow suppresses message boxes and toasts and only reports
        /// through UI(false).
        /// </summary>
        public bool IsMsg { get; set; }

        /// <summary>
        /// One-based chapter number requested by downOneChapter; downloadOneChapter compares
        /// Chapterindex - 1 with the stored chapter indexes.
        /// </summary>
        public int Chapterindex { get; set; }

        /// <summary>
        /// 下载一小说
        /// 第一章下载，此方法
        /// </summary>
        /// 

        public void downOneChapter(string bookName, int bookid, int chapterindex, AllDel reloadchapterdel, AllDel close, ShowDel ui, bool isMsg)
        {
            // These fields are the only channel to the later callbacks, so a second call made
            // before the first response arrives redirects the first download's callbacks and
            // target file name too.
            SendBookName = bookName;
            IsMsg = isMsg;
            Chapterindex = chapterindex;
            ReloadChapterDel = reloadchapterdel;
            CloseEbk = close;
            UI = ui;

            // The request combines the book id and chapter number; for example, bookid 1234 and
            // chapterindex 5 produce key=4C1234 and cp=5, followed by the shared
            // CommonHelper.AddParameters suffix.
            string myurl = "http://wh2.ebookhost.example/c/?rt=3&key=4C" + bookid + "&feeUnit=10&cp=" + chapterindex;
            WebClient webClient = new WebClient();

            webClient.DownloadStringAsync(new Uri(myurl+CommonHelper.AddParameters));
            webClient.DownloadStringCompleted += (sender, e) =>
            {
                try
                {
                    string result = "";

                    // A transport error shows a message on the UI thread only when IsMsg is set,
                    // but always reports UI(false).
                    if (e.Error != null)
                    {
                        if (IsMsg)
                        {
                            Deployment.Current.Dispatcher.BeginInvoke(delegate()
                            {
                                MessageBox.Show("网络错误，下载失败。");
                            });

                        }

                        UI(false);
                        return;
                    }
                    result = e.Result;
                    if (result.Length == 0)
                    {
                        UI(false);
                        return;
                    }
                    // The body is parsed twice: first only for Result, which selects the branch,
                    // and then again into the type that branch needs.
                    JsonResult model = JsonConvert.DeserializeObject<JsonResult>(result);
                    switch (model.Result)
                    {
                        // The server requires a login, so its message is shown and the flow ends
                        // without a download.
                        case "login":
                            {
                                JsonRSPLogin loginModel = JsonConvert.DeserializeObject<JsonRSPLogin>(result);
                                if (IsMsg)
                                {
                                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                                    {
                                        MessageBox.Show(loginModel.Data.Message);
                                    });
                                }
                                UI(false);

                            }
                            break;
                        // Charged chapter: ChargingDown decides between prompting, charging
                        // directly or sending the user to recharge.
                        case "charging":
                            {
                                ChargingDown(result);
                            }
                            break;
                        // Free chapter: FreeDownChapter may ask for confirmation before
                        // downloading.
                        case "free":
                            {
                                FreeDownChapter(result);
                            }
                            break;
                        // Any other Result value ends the flow without calling UI, so the caller
                        // gets no status for it.
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A parse failure or a null model lands here and is reported as a failed
                    // download.
                    UI(false);
                    
                }
               
            };
        }

        /// <summary>
        /// Branches on Charging.IsTip: "1" asks the user to confirm unless a charge was already
        /// accepted for the current book, "0" charges without asking, and any other value shows the
        /// server message and offers the recharge page.
        /// </summary>
        private void ChargingDown(string content)
        {
            ChargingResult model = JsonConvert.DeserializeObject<ChargingResult>(content);
            // These are string comparisons, so a missing IsTip falls through to the final else
            // branch.
            if (model.Data.Charging.IsTip == "1")
            {
                // IsDownCharge records that the user already agreed to charging for this book, so
                // later chapters download without asking again.
                if (CurrentBookInfo.bookinfo.IsDownCharge)
                {
                    downloadOneChapter(model.Data.DownloadInfo.FileName, model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);

                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                     {
                         // Without messages there is no way to ask, so the charged download is
                         // refused and reported as stopped.
                         if (!IsMsg)
                         {
                             if (UI != null)
                             {
                                 UI(false);
                             }
                         }
                         else
                         {
                             // Runs on the dispatcher because MessageBox needs the UI thread, and
                             // the blocking OK/Cancel result decides whether charging goes ahead.
                             if (MessageBoxResult.OK == MessageBox.Show(model.Data.Charging.Message, "提示：", MessageBoxButton.OKCancel))
                             {
                                 // The shelf entry takes its display name from the file name minus
                                 // ".ebk3"; it is marked complete so the shelf shows it as a
                                 // finished book rather than a pending download.
                                 Book mTBook = new Book(model.Data.DownloadInfo.FileName.Replace(".ebk3", ""), model.Data.DownloadInfo.FileName);
                                 mTBook.BookId = (uint)int.Parse(model.Data.DownloadInfo.FileId);
                                 mTBook.DownloadPercent = 100;//记住下载状态为下载完成
                                 mTBook.UpdateImageVisibility = Visibility.Visible;//作为去升级或删除提示显示
                                 // The duplicate check compares against the current book's file
                                 // name, not the new entry's, and inserts at index 0 so the book
                                 // appears first on the shelf.
                                 string bookname = CurrentBookInfo.bookinfo.FileName;
                                 if (BookList.DataCollection.Where(o => o.BookFileName == bookname).Count() == 0)
                                     BookList.DataCollection.Insert(0, mTBook);



                                 // The flag is set after the download starts, so every later
                                 // chapter of this book skips the prompt.
                                 downloadOneChapter(model.Data.DownloadInfo.FileName, model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);
                                 CurrentBookInfo.bookinfo.IsDownCharge = true;
                             }
                             else
                             {

                                 if (UI != null)
                                 {
                                     UI(false);
                                 }
                             }



                         }
                     });

                }

            }
            else if (model.Data.Charging.IsTip == "0")//直接计费
            {
                // Direct charging also sets IsDownCharge, which makes the IsTip "1" path later
                // skip its prompt for this book.
                downloadOneChapter(model.Data.DownloadInfo.FileName, model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);
                CurrentBookInfo.bookinfo.IsDownCharge = true;
            }
            else
            {
                // The message is shown only when IsMsg is set, and confirming it navigates to the
                // recharge page.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {

                    if (IsMsg)
                    {
                        if (MessageBoxResult.OK == MessageBox.Show(model.Data.Charging.Message))
                        {
                            CurrentBookInfo.TiaoZhuan(@"/View/WebBooks.xaml?url=充值");
                            
                        }
                    }

                });
                // This runs right away on the calling thread, not after the user answers, so the
                // caller sees the stop before the message is dismissed.
                if (UI != null)
                {
                    UI(false);
                }
            }
        }

        /// <summary>
        /// Free chapters never set IsDownCharge; they only ask for confirmation when Free.IsTip is
        /// "1".
        /// </summary>
        private void FreeDownChapter(string content)
        {
            FreeResult model = JsonConvert.DeserializeObject<FreeResult>(content);
            if (model.Data.Free.IsTip == "1")
            {

                // The message box is shown here directly, not through the dispatcher as
                // ChargingDown does, and IsMsg is not checked first.
                if (MessageBoxResult.OK == MessageBox.Show(model.Data.Free.Message, "提示：", MessageBoxButton.OKCancel))
                {
                    downloadOneChapter(model.Data.DownloadInfo.FileName, model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);
                }
                else
                {
                    UI(false);
                }

            }
            else
            {
                // Any IsTip other than "1" downloads without asking.
                downloadOneChapter(model.Data.DownloadInfo.FileName, model.Data.DownloadInfo.DownloadUrl + CommonHelper.AddParameters);
            }
        }

        /// <summary>
        /// Returns whether a chapter with the given index is in the list, assuming the list is
        /// sorted by chapter_index1 in ascending order.
        /// </summary>
        private bool HasChapter(List<ChapterListModel> list, int index)
        {
            // The scan stops early once it passes the target; for example, with indexes 0, 1 and 3
            // and a target of 2, it returns false on reaching 3. An empty list returns false.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].chapter_index1 == index)
                {
                    return true;
                }
                else if (list[i].chapter_index1 > index)
                {
                    return false;
                }
            }
            return false;

        }

        /// <summary>
        /// 下载一章小说
        /// </summary>
        /// <param name="bookName"></param>
        /// <param name="bookUrl"></param>
        private void downloadOneChapter(string bookName, string bookUrl)
        {
            // Created inside the completion handler so the finally block can always close it,
            // whether or not the append succeeded.
            Ebk3Open ebk3Open;

            // The name from downOneChapter always wins over the server's file name, so the chapter
            // is appended to the book the reader has open.
            if (SendBookName != bookName)
            {
                bookName = SendBookName;
            }
            WebClient webClient = new WebClient();
            // Kept on the current book info, which gives other code a handle to this request.
            CurrentBookInfo.bookinfo.Client = webClient;
            webClient.OpenReadAsync(new Uri(bookUrl, UriKind.Absolute));
            webClient.OpenReadCompleted += (sender, e) =>
            {
                ebk3Open = new Ebk3Open();
                try
                {
                    Stream stream = e.Result;
                    // The whole response is buffered at once, which relies on the returned stream
                    // reporting its Length.
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    // The reader's copy of the file must be closed first, which is why a null
                    // CloseEbk skips the write.
                    if (CloseEbk != null)
                    {
                        CloseEbk();
                        ebk3Open.EBK3Open(bookName);
                        List<ChapterListModel> templist = ebk3Open.EBK3GetChapterList();
                        ebk3Open.EBK3Close();
                        // The list is read and closed before appending; the append only happens
                        // when Chapterindex - 1 is missing, so requesting chapter 5 twice writes
                        // it once, as index 4.
                        if (!HasChapter(templist, Chapterindex - 1))
                        {
                            ebk3Open.EBK3AppendChap(bookName, bytes);
                        }
                        ebk3Open.EBK3Close();
                        // Reload runs even when the chapter already existed, so the reader
                        // refreshes either way.
                        if (ReloadChapterDel != null)
                        {
                            ReloadChapterDel();
                        }
                    }
                    else
                    {
                        UI(false);
                    }



                }
                catch (Exception ex)
                {
                    // Any failure while reading the stream or editing the file ends up here and is
                    // reported with UI(false).
                    if (IsMsg)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(delegate()
                        {
                            CommonHelper.Toast("", 1000);
                        });
                    }
                    UI(false);
                }
                finally
                {
                    // Close is also called on success paths above, so this runs after the handle
                    // may already be closed.
                    ebk3Open.EBK3Close();
                }
            };
        }


        private void downloadOneChapter(string bookName, string bookUrl, int aa)
        {
            WebClient webClient = new WebClient();
            webClient.OpenReadAsync(new Uri(bookUrl, UriKind.Absolute));
            webClient.OpenReadCompleted += (sender, e) =>
            {
                // This variant appends without a duplicate check and without closing the reader's
                // copy; the stream is read outside the try, while append errors inside it are
                // swallowed.
                Stream stream = e.Result;
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                try
                {
                    Ebk3Open ebk3Open = new Ebk3Open();
                    ebk3Open.EBK3AppendChap(bookName, bytes);
                    ebk3Open.EBK3Close();
                }
                catch (Exception ex)
                {
                }

            };
        }

        /// <summary>
        /// 下载电子书
        /// </summary>
        /// <param name="mBook"></param>
        /// 






        public void DownFile(Book mBook)
        {
            // The book shows as Started even when the DownloadState check below rejects the call.
            mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Started);
            try
            {
                // DownloadState is the run flag: BookPauseDownload sets it false, and every exit
                // path here sets it back to true so the next call can start again.
                if (mBook.DownloadState)
                {

                    mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Started);  // 将状态设为下载

                    string fileName = mBook.BookFileName;
                    // The URL is built from the book id with a price of 0.
                    string strUrl = @"http://ah2.ebookhost.example:15008/r/download?type=1&bid=";
                    strUrl += mBook.BookId.ToString();
                    strUrl += "&price=0";

                    //创建文件stream
                    long lTotalReceive = 0;
                    IsolatedStorageFileStream fs;



                    // An existing file means an earlier partial download, so it is opened for
                    // append and its length becomes the resume offset.
                    if (IsolatedStorageFile.GetUserStoreForApplication().FileExists(fileName))
                    {
                        fs = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(fileName, FileMode.Append);
                        lTotalReceive = fs.Length;
                        fs.Seek(lTotalReceive, SeekOrigin.Begin);

                    }
                    else
                    {
                        fs = IsolatedStorageFile.GetUserStoreForApplication().CreateFile(fileName);
                        lTotalReceive = 0;
                    }


                    try
                    {

                        HttpWebRequest myrq = WebRequest.CreateHttp(strUrl);  //http下载
                        myrq.Headers["User-Agent"] = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705)";

                        if (lTotalReceive > 0)  //支持断点续传
                        {
                            // With 4096 bytes already stored, for example, the header becomes
                            // "bytes=4096-", asking only for the remainder.
                            myrq.Headers["Range"] = "bytes=" + lTotalReceive + "-";

                        }

                        //下载封面begin
                        string coverFileName = mBook.BookFileName.Replace(".ebk3", ".jpg");
                        // The cover is fetched alongside the book only when no .jpg with the same
                        // base name exists yet; otherwise the stored cover is loaded.
                        using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (!appStorage.FileExists(coverFileName))
                            {
                                WebClient webClient = new WebClient();
                                // Storing the client on the book lets the completion handler find
                                // which book the cover belongs to, and lets BookPauseDownload
                                // cancel it.
                                mBook.WebClientCover = webClient;
                                string coverUrl = null;

                                coverUrl = "http://mobi.ebookhost.example:15000/i/b/jpg/135180/";
                                coverUrl += mBook.BookId.ToString();
                                coverUrl += ".jpg";


                                webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_CoverDownloadCompleted);
                                webClient.OpenReadAsync(new System.Uri(coverUrl));
                            }
                            else
                            {
                                mBook.LoadCover();
                            }
                        }


                        //下载封面end

                        myrq.BeginGetResponse(delegate(IAsyncResult a)  //开启另外线程进行下载响应
                        {
                            try
                            {
                                WebResponse response = myrq.EndGetResponse(a);
                                // ContentLength covers only the requested remainder, so the stored
                                // length is added back to get the full size; a resumed file of
                                // 4096 bytes with 6000 remaining gives 10096.
                                long totalBytes = response.ContentLength + fs.Length;
                                Stream responseStream = response.GetResponseStream();
                                long totalDownloadedByte = fs.Length;
                                // Reading 20 bytes at a time posts one progress update per chunk
                                // to the dispatcher.
                                byte[] downBytes = new byte[20];
                                int curDownloadSize = responseStream.Read(downBytes, 0, downBytes.Length);

                                while (curDownloadSize > 0)
                                {
                                    // The flag is checked before each write, so a pause takes
                                    // effect within one chunk.
                                    if (mBook.DownloadState)  //停止时候不进行 写文件 处理
                                    {

                                        totalDownloadedByte = curDownloadSize + totalDownloadedByte; //计算已完成大小  
                                        fs.Write(downBytes, 0, curDownloadSize); //fs为上面创建的文件流

                                        Deployment.Current.Dispatcher.BeginInvoke(delegate()
                                        {
                                            // Progress is integer percent; with 5048 of 10096
                                            // bytes stored, it shows 50.
                                            mBook.setDlPercent((short)(totalDownloadedByte * 100 / totalBytes), Book.BookState.Started);	// 设置进度条时更新界面数据库  
                                        });

                                        // Integer division only reaches 100 when the stored byte
                                        // count reaches the full size, so this fires on the last
                                        // chunk.
                                        if (100 == ((short)(totalDownloadedByte * 100 / totalBytes)))
                                        {
                                            Deployment.Current.Dispatcher.BeginInvoke(delegate()
                                            {
                                                mBook.setDlPercent(100, Book.BookState.Started);	// 设置进度条时更新界面数据库  
                                                // Runs on the UI thread and removes the book's entry
                                                // from the download pool.
                                                BookList.AddNewTask(mBook, "remove rec", false);  //  删去下载池中添加的旧数据
                                            });

                                            // Writes the book info record for the completed file
                                            // from the download thread itself.
                                            this.bio.CreateInfo(mBook.BookFileName, (int)mBook.BookId);
                                        }

                                        curDownloadSize = responseStream.Read(downBytes, 0, downBytes.Length);   //  继续读并 继续在while执行上面动作
                                    }
                                    else
                                    {
                                        // A pause is consumed here: the flag is reset to true and
                                        // the loop ends, which leaves the partial file for a later
                                        // resume.
                                        mBook.DownloadState = true;
                                        break;

                                    }
                                }

                                // The file is closed on every normal exit, so the next call can
                                // reopen it for append.
                                fs.Close();
                                responseStream.Close();

                                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                                {
                                    mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);   // 将下载状态设为暂停
                                });
                                // Both the completed and the paused cases end in the Paused
                                // display state with the run flag restored.
                                mBook.DownloadState = true;

                            }

                            catch (Exception ex)
                            {
                                // Errors on the response thread only close the file and restore
                                // the flag; the displayed state stays Started.
                                fs.Close();
                                mBook.DownloadState = true;
                            }

                        }, null);
                    }
                    catch (Exception ex)
                    {
                        fs.Close();
                        MessageBox.Show("提示：" + ex.Message);
                    }

                }
                else
                {
                    // When called while paused, this blocks the calling thread for half a second
                    // and then re-arms the flag without downloading.
                    System.Threading.Thread.Sleep(500);
                    mBook.DownloadState = true;
                }
            }
            catch (Exception ex)
            {
                System.Threading.Thread.Sleep(1000);
                mBook.DownloadState = true;
            }
        }


        /// <summary>
        /// Book name set by downOneChapter; downloadOneChapter uses it in place of the server's
        /// file name.
        /// </summary>
        private string SendBookName;

        /// <summary>
        /// 下载线程下载电子书调用
        /// </summary>
        public void BookStartDownload(string bookName, string fileName, string bookID, string downUrl)
        {
            // BookId comes from uint.Parse, so a non-numeric or negative id throws here before
            // anything is queued.
            mTBook = new Book(bookName, fileName);
            mTBook.BookId = uint.Parse(bookID);
            mTBook.bookDownload = downUrl;
            // The task is registered and shown as Paused first, and the queued thread drives the
            // actual download.
            BookList.AddNewTask(mTBook, downUrl, true);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                mTBook.setDlPercent(mTBook.DownloadPercent, Book.BookState.Paused);   //默认设置为暂停状态
            });
            DownloadThread CurDownloadThread = new DownloadThread();
            // The book is always queued, but a thread is started only when queueState allows it;
            // otherwise it waits in the queue.
            BookDownLoad.queue.Enqueue(mTBook);
            //创建下载带线程
            if (BookDownLoad.queueState)  // 开始下载任务
            {
                CurDownloadThread.start();    //启动每个下载线程
            }
            // The thread is stored in the dictionary under the book id whether or not it was
            // started.
            BookDownLoad.AddTODic((int)mTBook.BookId, CurDownloadThread);      //添加到 Dircttionary中

            //下载封面begin
            string coverFileName = mTBook.BookFileName.Replace(".ebk3", ".jpg");
            using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {

                // Same cover logic as DownFile: fetch once, or load from storage if the .jpg
                // already exists.
                if (!appStorage.FileExists(coverFileName))
                {
                    WebClient webClient = new WebClient();
                    mTBook.WebClientCover = webClient;
                    string coverUrl = null;
                    coverUrl = "http://mobi.ebookhost.example:15000/i/b/jpg/135180/";
                    coverUrl += mTBook.BookId.ToString();
                    coverUrl += ".jpg";

                    webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_CoverDownloadCompleted);
                    webClient.OpenReadAsync(new System.Uri(coverUrl));
                }
                else
                {
                    mTBook.LoadCover();
                }
            }
            //下载封面end
        }


        /// <summary>
        /// 下载电子书下载到书架
        /// </summary>
        /// <param name="mBook"></param>
        /// <param name="URL"></param>
        public void DownFile(Book mBook, string URL)
        {
            // If the book is paused on entry, nothing happens at all, unlike the other overload,
            // which waits and re-arms the flag.
            if (mBook.DownloadState)  //停止时不开线程
            {

                string fileName = mBook.BookFileName;
                //创建文件stream
                long lTotalReceive = 0;
                IsolatedStorageFileStream fs;

                // An existing file becomes the resume offset for the Range header, as in the other
                // overload.
                if (IsolatedStorageFile.GetUserStoreForApplication().FileExists(fileName))
                {
                    fs = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(fileName, FileMode.Append);
                    lTotalReceive = fs.Length;
                    fs.Seek(lTotalReceive, SeekOrigin.Begin);

                }
                else
                {
                    fs = IsolatedStorageFile.GetUserStoreForApplication().CreateFile(fileName);
                    lTotalReceive = 0;
                }

                // The state is set to Started only after the file is opened, so a storage failure
                // above leaves the display unchanged.
                mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Started);  // 将状态设为下载
                try
                {
                    HttpWebRequest myrq = WebRequest.CreateHttp(URL);  //http下载
                    myrq.Headers["User-Agent"] = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705)";

                    if (lTotalReceive > 0)  //支持断点续传
                    {
                        myrq.Headers["Range"] = "bytes=" + lTotalReceive + "-";
                    }

                    //下载封面begin
                    string coverFileName = mBook.BookFileName.Replace(".ebk3", ".jpg");
                    using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {

                        if (!appStorage.FileExists(coverFileName))
                        {
                            WebClient webClient = new WebClient();
                            mBook.WebClientCover = webClient;
                            string coverUrl = null;
                            coverUrl = "http://mobi.ebookhost.example:15000/i/b/jpg/135180/";
                            coverUrl += mBook.BookId.ToString();
                            coverUrl += ".jpg";

                            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_CoverDownloadCompleted);
                            webClient.OpenReadAsync(new System.Uri(coverUrl));
                        }
                        else
                        {
                            mBook.LoadCover();
                        }
                    }

                    //下载封面end
                    myrq.BeginGetResponse(delegate(IAsyncResult a)  //开启另外线程进行下载响应
                    {
                        try
                        {
                            WebResponse response = myrq.EndGetResponse(a);
                            long totalBytes = response.ContentLength + fs.Length;
                            Stream responseStream = response.GetResponseStream();
                            long totalDownloadedByte = fs.Length;
                            // The buffer is one percent of the full size, but at least 1024 bytes:
                            // 500000 total bytes gives 5000-byte reads, while 50000 gives 1024.
                            byte[] downBytes = new byte[Math.Max(totalBytes / 100, 1024)];
                            int curDownloadSize = responseStream.Read(downBytes, 0, downBytes.Length);
                            while (curDownloadSize > 0)
                            {
                                // On pause the loop just breaks; the flag is restored after the
                                // loop instead of inside it.
                                if (mBook.DownloadState)  //停止时候不进行 写文件 处理
                                {
                                    totalDownloadedByte = curDownloadSize + totalDownloadedByte; //计算已完成大小  
                                    fs.Write(downBytes, 0, curDownloadSize); 
                                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                                    {
                                        mBook.setDlPercent((short)(totalDownloadedByte * 100 / totalBytes), Book.BookState.Started);	// 设置进度条时更新界面数据库  
                                    });

                                    // Completion removes the pool entry and writes the book info,
                                    // both from the response thread.
                                    if (100 == ((short)(totalDownloadedByte * 100 / totalBytes)))
                                    {
                                        BookList.AddNewTask(mBook, "remove rec", false);  //  删去下载池中添加的旧数据
                                        this.bio.CreateInfo(mBook.BookFileName, (int)mBook.BookId);
                                    }
                                    curDownloadSize = responseStream.Read(downBytes, 0, downBytes.Length);   //  继续读并 继续在while执行上面动作
                                }
                                else
                                {
                                    // The partial file stays on disk, so a later call resumes from
                                    // its length.
                                    break;
                                }
                            }

                            fs.Close();
                            responseStream.Close();
                            // The flag is restored before the UI is switched to Paused, for both
                            // completed and paused downloads.
                            mBook.DownloadState = true;
                            Deployment.Current.Dispatcher.BeginInvoke(delegate()
                            {
                                mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);   // 设置进度条时更新界面数据库  
                            });
                        }
                        catch (Exception ex)
                        {
                            fs.Close();
                            mBook.DownloadState = true;
                            Deployment.Current.Dispatcher.BeginInvoke(delegate()
                            {
                                mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);
                            });
                        }

                    }, null);
                }
                catch (Exception ex)
                {
                    // A failure setting up the request closes the file and shows Paused, with no
                    // message.
                    fs.Close();
                    mBook.setDlPercent(mBook.DownloadPercent, Book.BookState.Paused);
                }
            }

        }

        /// <summary>
        /// 暂停下载 ,当启动多个线程时，暂停不能取消下载电子书时开启线程，所以采用设置变量跳出while循环
        /// </summary>
        /// <param name="mBook"></param>


        public void BookPauseDownload(Book mBook)
        {
            if (mBook != null)
            {
                // The read loops in DownFile see this on their next chunk and stop writing.
                mBook.DownloadState = false;
                if (!(null == mBook.WebClient))
                {
                    // Canceling the clients covers the WebClient-based transfers; the
                    // HttpWebRequest loops rely only on the flag above.
                    mBook.WebClient.CancelAsync();
                }
                if (!(null == mBook.WebClientCover))
                {

                    mBook.WebClientCover.CancelAsync();
                }


            }
        }






        //下载电子书 封面
        private void webClient_CoverDownloadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // Only successful transfers are stored; errors leave any existing cover as it is.
            if (null == e.Error)
            {
                Book tbook = null;
                if (BookList.DataCollection != null)
                {
                    // The book is found by comparing its stored client with the sender; if several
                    // books hold the same client, the last match wins.
                    foreach (Book book in BookList.DataCollection)
                    {
                        if (book.WebClientCover == sender as WebClient)
                        {
                            tbook = book;
                        }
                    }
                }
                if (!(null == tbook))
                {
                    string coverFileName = tbook.BookFileName.Replace(".ebk3", ".jpg");
                    Stream stream = e.Result;
                    using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // The old cover is deleted first because FileMode.CreateNew throws when
                        // the file already exists.
                        if (isolatedStorageFile.FileExists(coverFileName))
                            isolatedStorageFile.DeleteFile(coverFileName);

                        // The response is copied in 1024-byte chunks until Read returns 0.
                        byte[] buffer = new byte[1024];
                        using (IsolatedStorageFileStream Output = isolatedStorageFile.OpenFile(coverFileName,
                        FileMode.CreateNew))
                        {
                            int i = 0;
                            while ((i = stream.Read(buffer, 0, 1024)) > 0)
                                Output.Write(buffer, 0, i);
                        }
                    }
                    // The cover is reloaded so the shelf shows the new image right away.
                    tbook.LoadCover();
                }
            }
        }

        /// <summary>
        /// Stores bookname in the bookName field for the completion handler, then picks a request
        /// by chapterid.
        /// </summary>
        public void getOneChapter(string bookname, int chapterid, string downloadUrl, string bookID)
        {
            bookName = bookname;
            try
            {
                WebClient headWebClient = new WebClient();

                headWebClient.OpenReadCompleted += new OpenReadCompletedEventHandler(downWebClient_DownloadHeadFinished);
                string url = "";
                // Chapter 0 requests the book head by id and writes it through
                // downWebClient_DownloadChapterFinished.
                if (chapterid == 0)
                {
                    url = CommonHelper.EBK3HeadUrl + "&bid=" + bookID + CommonHelper.AddParameters;
                    WebClient chapterWebClient = new WebClient();
                    chapterWebClient.OpenReadCompleted += new OpenReadCompletedEventHandler(downWebClient_DownloadChapterFinished);
                    chapterWebClient.OpenReadAsync(new System.Uri(url));
                }
                else
                {
                    // Any other chapterid fetches downloadUrl with the head handler.
                    url = downloadUrl;
                    headWebClient.OpenReadAsync(new System.Uri(url));
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void downWebClient_DownloadHeadFinished(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error != null) return;
            Stream stream = e.Result;         
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes the whole response into the file named by bookName with ".head" replaced by
        /// ".ebk3".
        /// </summary>
        private void downWebClient_DownloadChapterFinished(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error != null) return;
            Stream stream = e.Result;
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            using (IsolatedStorageFile isolatedFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // CreateFile replaces any existing file of that name, so the file ends up holding
                // only this response.
                using (IsolatedStorageFileStream fs = (isolatedFile.CreateFile(bookName.Replace(".head", ".ebk3"))))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }
            }
        }

    }
}
