/*
 * Runs the app's store, account, download, online reading, update and feedback flows against an
 * in-process Server, each test starting its own server and phone. InStore opens a store tile and
 * polls until the server has auto-registered u100001. Downloading routes one download through a
 * second, slow server whose Log callback blocks chosen requests on events. Maintenance runs a bare
 * TCP listener that answers every request with a fixed notice. Through swaps the process-wide
 * default web proxy, so the order of Through calls around each action decides which server sees
 * that action's requests, and files and progress are checked by polling.
 */
using System.Linq;
using System.Threading;
using BookServer;
using PhoneHost;
using Xunit;

namespace GaldalioelleRia.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// Prefix that the saved store URLs are compared against after quitting.
        /// </summary>
        private const string App = "http://app.bookcloud.example/zybook/u/p/";

        /// <summary>A store page opened from its home tile; the phone auto-registered as u100001.</summary>
        private static Phone InStore(Server server, string tile = "homeTileSellwell")
        {
            var phone = Device.AtHome(server);
            phone.Do("tap " + tile);
            // Waits for the first link so that the link indices callers use refer to a loaded
            // page.
            phone.Until("link 0:");
            // Registration happens in the background; this polls up to 100 × 50 ms = 5 s and
            // returns anyway if the account never appears, leaving later assertions to fail.
            for (int i = 0; i < 100 && server.GetAccount("u100001") == null; i++) Thread.Sleep(50);
            return phone;
        }

        /// <summary>
        /// Tests compare counts taken before and after an action to show a request was or was not
        /// sent.
        /// </summary>
        private static int Count(Server server, string part) => server.Requests.Count(r => r.Contains(part));

        /// <summary>The file once the application has written it to the end (downloads run on the application's threads; a file they hold open is read again later).</summary>
        private static byte[] File(string name, int length)
        {
            byte[] bytes = null;
            // Up to 200 passes of 50 ms, about 10 s, stopping once at least length bytes were
            // read; returns null if the file never appears, or the last shorter read if it never
            // fills.
            for (int i = 0; i < 200 && (bytes == null || bytes.Length < length); i++, Thread.Sleep(50))
            {
                using var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
                // A missing file skips the pass, but the increment and sleep in the for header
                // still run.
                if (!store.FileExists(name)) continue;
                try
                {
                    // FileShare.ReadWrite lets the read open a file the app still has open for
                    // writing.
                    using var stream = store.OpenFile(name, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    bytes = new byte[stream.Length];
                    stream.ReadExactly(bytes);
                }
                catch (System.IO.IsolatedStorage.IsolatedStorageException) { }
            }
            return bytes;
        }

        /// <summary>Turns pages forward until the text shows (a chapter not on the phone yet is fetched first).</summary>
        private static string PageTo(Phone phone, string text)
        {
            string screen = phone.Do("screen");
            // At most six turns, each a tap on the viewer's right-hand side at x 400 followed by
            // Until; the last screen is returned even if the text never showed, so the caller's
            // Contains reports the failure.
            for (int i = 0; i < 6 && !screen.Contains(text); i++)
            {
                phone.Do("tap bookViewer 400 100");
                screen = phone.Until(text, 1);
            }
            return screen;
        }

        [Fact]
        public void StoreSectionsSearchAndPersonalCentreWithBackRefreshAndHome()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server, "homeTileNv");
            // The women's section tile opens on the free book as its first link.
            Assert.Contains("\"女生频道\"\n  link 0: 下载《青石巷的春天》 林晚舟（免费）", phone.Do("screen"));
            phone.Do("appbar 搜索");
            Assert.Contains("\"搜索\"", phone.Until("\"搜索\""));
            phone.Do("appbar 个人中心");
            Assert.Contains("link 0: 登录 reader01", phone.Until("link 0: 登录 reader01"));
            // Each 返回 steps back one store page; after two, the first page is reached and the
            // button is shown disabled.
            Assert.Contains("\"搜索\"", phone.Do("appbar 返回"));
            Assert.Contains("\"女生频道\"", phone.Do("appbar 返回"));
            Assert.Contains("[返回 (disabled)]", phone.Do("screen"));
            // Refresh must ask for the current section page again, so the count of that request
            // has to grow.
            int pages = Count(server, "book.php?key=4B101");
            phone.Do("appbar 刷新");
            Assert.True(Count(server, "book.php?key=4B101") > pages);
            Assert.StartsWith("== /MainPage.xaml", phone.Do("appbar 首页"));
            Assert.Contains("\"男生频道\"", phone.Do("tap homeTileNan"));

            phone.Do("quit");
            // Once the app has quit, the search and men's section addresses it visited are stored
            // as settings built on the App prefix.
            Assert.Equal(App + "search.php?key=1S1", Device.SavedSettings()["searchUrl"]);
            Assert.Equal(App + "book.php?key=4B4", Device.SavedSettings()["ManUrl"]);
        }

        [Fact]
        public void AccountAutoRegisterLoginModifyPasswordsCheckCodeLogoutAndRegister()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server, "homeTilePeople");
            // Auto-registration stores the generated name as the login name before any login.
            Assert.Equal("u100001", Device.SavedSettings()["LoginName"]);
            // On the logged-out page link 1 must get the wrong-credentials message, while link 0
            // logs in as reader01 and turns link 0 into logout.
            Assert.Contains("用户名或密码错误。", phone.Do("link 1"));
            phone.Do("link 0");
            Assert.Contains("link 0: 注销", phone.Until("link 0: 注销"));
            Assert.Equal("reader01", Device.SavedSettings()["LoginName"]);
            Assert.Contains("资料修改成功。", phone.Do("link 1"));
            Assert.Contains("密码修改成功。", phone.Do("link 2"));
            // Profile and password changes are checked on the server's account record, not only on
            // screen.
            Assert.Equal(("爱读书", "654321"), (server.GetAccount("reader01").NickName, server.GetAccount("reader01").Password));
            Assert.Contains("密码已发送到您绑定的手机。", phone.Do("link 4"));
            Assert.Contains("验证码正确。", phone.Do("link 5"));
            Assert.Contains("验证码错误。", phone.Do("link 6"));

            // Link 0 is now logout, and the server must mark reader01 logged out.
            phone.Do("link 0");
            Assert.False(server.GetAccount("reader01").LoggedIn);
            phone.Do("appbar 个人中心");
            phone.Until("link 2: 注册 reader02");
            Assert.Contains("注册成功。", phone.Do("link 2"));
            Assert.True(server.GetAccount("reader02").LoggedIn);
            // Registration saves both the new login name and rgt "1".
            Assert.Equal(("reader02", "1"), (Device.SavedSettings()["LoginName"], Device.SavedSettings()["rgt"]));
            phone.Do("appbar 个人中心");
            Assert.Contains("link 0: 注销", phone.Until("link 0: 注销"));
            phone.Do("link 0");
            phone.Do("appbar 个人中心");
            phone.Until("link 2: 注册 reader02");
            // Registering the same name a second time is refused.
            Assert.Contains("用户名已存在。", phone.Do("link 2"));
            // Only requests after the restart are searched, so a match shows the saved reader02
            // login was sent again on reopening the personal centre.
            int before = server.Requests.Count;
            phone.Do("quit");
            phone.Do("start");
            phone.Do("tap homeTilePeople");
            phone.Until("link 0:");
            Assert.Contains(server.Requests.Skip(before), r => r.Contains("user.php?key=1U1") && r.Contains("&usr=reader02&"));
        }

        [Fact]
        public void RechargeIsAnsweredUnpaidAndLeavesTheBalance()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server, "homeTilePeople");
            phone.Do("link 0");
            phone.Until("link 3: 充值卡充值10元");
            phone.Do("link 3");
            // Recharges reach the server in the background; poll up to 5 s.
            for (int i = 0; i < 100 && server.Recharges.Count == 0; i++) Thread.Sleep(50);
            Assert.Contains("Money=10", server.Recharges.Single());
            // The recharge arrives with Money=10 but leaves the balance at 0.
            Assert.Equal(0, server.GetAccount("reader01").Balance);
        }

        [Fact]
        public void CollectIsRefusedWhileLoggedOutAndKeptOnTheAccountOnceLoggedIn()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server);
            // While logged out, collecting is refused on the phone and no collect.php request is
            // made.
            Assert.Contains("请先登录后再进行收藏。", phone.Do("link 2"));
            Assert.Equal(0, Count(server, "collect.php"));
            phone.Do("appbar 个人中心");
            phone.Until("link 0: 登录 reader01");
            phone.Do("link 0");
            phone.Until("link 0: 注销");
            phone.Do("appbar 畅销榜");
            phone.Until("link 2: 收藏");
            Assert.Contains("收藏成功。", phone.Do("link 2"));
            // After login the same link stores book 2000001 on reader01's account.
            Assert.Equal(2000001, server.GetAccount("reader01").Collected.Single());
        }

        [Fact]
        public void FreeBookIsDownloadedWholeToTheShelf()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server);
            // The toast appears at once while the file fills in the background.
            Assert.Contains("toast: 提示：当前书籍正在下载。", phone.Do("link 0"));
            byte[] book = Catalog.Find(2000001).Book();
            // The stored file must equal the catalogue's bytes exactly.
            Assert.Equal(book, File("《青石巷的春天》.ebk3", book.Length));
            phone.Do("back");
            Assert.Contains("  0: image | 《青石巷的春天》", phone.Do("tap homeTileBookshelf"));
            phone.Do("tap itemsControl 0");
            Assert.Contains("这是《青石巷的春天》的第1章", phone.Until("这是《青石巷的春天》的第1章"));
        }

        [Fact]
        public void ChargedBookAsksOrChargesSilentlyUnpaidLeadsToRechargeAndLoginIsAskedFor()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server);
            server.GiveBalance("u100001", 300);
            // The cancel answer is set before the click, so the confirmation for the 200-point
            // book is declined and no download request is sent.
            phone.Do("answer cancel");
            Assert.Contains("《远山来信》需要200阅点，您的余额为300阅点，确定下载吗？ [ok/cancel]", phone.Do("link 3"));
            Assert.Equal(0, Count(server, "/r/download?type=1&bid=2000002"));
            phone.Do("link 3");
            Assert.NotNull(File("《远山来信》.ebk3", Catalog.Find(2000002).Book().Length));
            // Link 6 is charged with no message box at all.
            Assert.DoesNotContain("message box", phone.Do("link 6"));
            Assert.NotNull(File("《星河旅店》.ebk3", Catalog.Find(2000003).Book().Length));
            Assert.Equal(new[] { 2000002, 2000003 }, server.GetAccount("u100001").Owned);
            Assert.Equal(0, server.GetAccount("u100001").Balance);

            // With 0 points left, the 5000-point book gets the insufficient balance dialog and the
            // app moves on to the recharge page.
            Assert.Contains("您的余额不足，《千灯夜渡》需要5000阅点，请先充值。 [ok]", phone.Do("link 9"));
            Assert.Contains("\"充值中心\"", phone.Until("\"充值中心\""));
            phone.Do("appbar 畅销榜");
            phone.Until("link 12:");
            Assert.Contains("《听雨楼》需要登录后才能阅读，请先登录。 [ok]", phone.Do("link 12"));
            // The login-only book must not reach the priced request for 2000005.
            Assert.Equal(0, Count(server, "bid=2000005&price"));
        }

        [Fact]
        public void DownloadOrOnlineReadingOfABookThatNeedsLoginClosesTheLoadingOverlay()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server);
            // Links 12 and 13 are the two ways into the same login-only book; both must show the
            // dialog with the loading text gone.
            string screen = phone.Do("link 12");
            Assert.Contains("《听雨楼》需要登录后才能阅读，请先登录。 [ok]", screen);
            Assert.DoesNotContain("正在加载", screen);
            screen = phone.Do("link 13");
            Assert.Contains("《听雨楼》需要登录后才能阅读，请先登录。 [ok]", screen);
            Assert.DoesNotContain("正在加载", screen);
        }

        [Fact]
        public void DownloadShowsItsProgressOnTheShelfIsPausedAndResumesWhereItStopped()
        {
            using var server = new Server();
            using var held = new ManualResetEventSlim();
            // Log runs for each request; blocking on held for up to 5 s keeps the type=1 download
            // unanswered while the shelf is inspected.
            server.Log = line => { if (line.Contains("/r/download?type=1")) held.Wait(5000); };
            server.Start();
            var phone = InStore(server);
            Storage.Write("《青石巷的春天》.jpg", Catalog.Cover);
            phone.Do("link 0");
            phone.Do("back");
            // The shelf entry's state text changes from 开始 to 暂停 after the pause menu item.
            Assert.Contains("0: image | 《青石巷的春天》 | 开始 已完成0%", phone.Do("tap homeTileBookshelf"));
            Assert.Contains("0: image | 《青石巷的春天》 | 暂停 已完成0%", phone.Do("menu itemsControl 0 暂停"));
            held.Set();
            byte[] book = Catalog.Find(2000001).Book();
            // The first 1000 bytes stand as the part already downloaded; writing the whole book
            // after them again would fail the equality below.
            Storage.Write("《青石巷的春天》.ebk3", book.Take(1000).ToArray());

            phone.Do("menu itemsControl 0 继续下载");
            Assert.Equal(book, File("《青石巷的春天》.ebk3", book.Length));
            // The newline right after the name means the progress suffix is gone once the download
            // is done.
            Assert.Contains("0: image | 《青石巷的春天》\n", phone.Until("0: image | 《青石巷的春天》\n"));
        }

        /// <summary>The phone's network goes through this proxy (a server's address) from now on.</summary>
        private static void Through(string proxy) => System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(proxy);

        /// <summary>
        /// 《青石巷的春天》 downloading from the queue through slow, which holds a queued download back
        /// until queued is set and one resumed on the shelf until resumed is set; the store page shown,
        /// coming through server.
        /// </summary>
        private static Phone Downloading(Server server, Server slow, ManualResetEventSlim queued, ManualResetEventSlim resumed)
        {
            // Downloads addressed to download.example are the ones resumed from the shelf and wait
            // on resumed; any other type=1 download waits on queued, each for at most 5 s.
            slow.Log = line => { if (line.Contains("/r/download?type=1")) (line.Contains("//download.example") ? resumed : queued).Wait(5000); };
            server.Start();
            slow.Start();
            var phone = InStore(server);
            foreach (string name in new[] { "青石巷的春天", "白鹭洲", "远山来信", "星河旅店" })
                Storage.Write("《" + name + "》.jpg", Catalog.Cover);
            // Only the click on link 0 goes through slow; switching back right after sends the
            // store pages and later clicks to server unless a test switches again.
            Through(slow.ProxyUrl);
            phone.Do("link 0");
            Through(server.ProxyUrl);
            return phone;
        }

        [Fact]
        public void PausingADownloadLetsTheBookQueuedBehindItDownload()
        {
            using var server = new Server();
            using var slow = new Server();
            using var queued = new ManualResetEventSlim();
            using var resumed = new ManualResetEventSlim();
            var phone = Downloading(server, slow, queued, resumed);
            // Link 15 adds 《白鹭洲》 (book 2000006) behind the held download.
            phone.Do("link 15");
            phone.Do("back");
            Assert.Contains("1: image | 《青石巷的春天》 | 开始 已完成0%", phone.Do("tap homeTileBookshelf"));
            // Pausing the held download, now index 1, must let 《白鹭洲》 run and finish even though
            // queued is never set.
            Assert.Contains("1: image | 《青石巷的春天》 | 暂停 已完成0%", phone.Do("menu itemsControl 1 暂停"));
            phone.Until("0: image | 《白鹭洲》\n");
            byte[] book = Catalog.Find(2000006).Book();
            Assert.Equal(book, File("《白鹭洲》.ebk3", book.Length));
        }

        [Fact]
        public void PausingAResumedDownloadStopsItAndNotTheQueuedDownloadAfterIt()
        {
            using var server = new Server();
            using var slow = new Server();
            using var queued = new ManualResetEventSlim();
            using var resumed = new ManualResetEventSlim();
            var phone = Downloading(server, slow, queued, resumed);
            phone.Do("link 15");
            phone.Do("back");
            phone.Do("tap homeTileBookshelf");
            // With slow in front again, the download started by the next pause goes through slow
            // and waits on queued.
            Through(slow.ProxyUrl);
            Assert.Contains("0: image | 《白鹭洲》 | 开始 已完成0%", phone.Do("menu itemsControl 1 暂停"));
            // Index 1 is resumed from the shelf and so waits on resumed; pausing it again must
            // leave 《白鹭洲》 alone, which finishes once queued is set.
            phone.Do("menu itemsControl 1 继续下载");
            Assert.Contains("1: image | 《青石巷的春天》 | 暂停 已完成0%", phone.Do("menu itemsControl 1 暂停"));
            queued.Set();
            phone.Until("0: image | 《白鹭洲》\n");
            byte[] book = Catalog.Find(2000006).Book();
            Assert.Equal(book, File("《白鹭洲》.ebk3", book.Length));
        }

        [Fact]
        public void BooksQueuedAfterABookResumedOnTheShelfDownloadIntoTheirOwnFiles()
        {
            using var server = new Server();
            using var slow = new Server();
            using var queued = new ManualResetEventSlim();
            using var resumed = new ManualResetEventSlim();
            var phone = Downloading(server, slow, queued, resumed);
            // 300 points pays for links 3 and 6, which cost 200 and 100 in the charging test.
            server.GiveBalance("u100001", 300);
            phone.Do("link 15");
            phone.Do("link 3");
            phone.Do("link 6");
            phone.Do("back");
            // The three added books sit in front of 《白鹭洲》, which is shown paused at index 2.
            Assert.Contains("2: image | 《白鹭洲》 | 暂停 已完成0%", phone.Do("tap homeTileBookshelf"));
            Through(slow.ProxyUrl);
            // Only the resume goes through slow and waits on resumed; switching back at once sends
            // the queued books to server.
            phone.Do("menu itemsControl 2 继续下载");
            Through(server.ProxyUrl);
            queued.Set();
            // 《星河旅店》 finishing while 《白鹭洲》 is still held shows the queue moved on without the
            // resumed book.
            phone.Until("0: image | 《星河旅店》\n");
            resumed.Set();
            phone.Until("2: image | 《白鹭洲》\n");
            // Each queued book must fill its own file with its own bytes.
            foreach (var queuedBook in new[] { Catalog.Find(2000002), Catalog.Find(2000003) })
                Assert.Equal(queuedBook.Book(), File(queuedBook.FileName, queuedBook.Book().Length));
        }

        [Fact]
        public void ABookResumedOnTheShelfLastInTheQueueLeavesTheQueueFreeForTheNextDownload()
        {
            using var server = new Server();
            using var slow = new Server();
            using var queued = new ManualResetEventSlim();
            using var resumed = new ManualResetEventSlim();
            var phone = Downloading(server, slow, queued, resumed);
            phone.Do("link 15");
            phone.Do("back");
            phone.Do("tap homeTileBookshelf");
            Through(slow.ProxyUrl);
            // Index 0 is 《白鹭洲》, the last in the queue, resumed through slow so it waits on
            // resumed.
            phone.Do("menu itemsControl 0 继续下载");
            Through(server.ProxyUrl);
            queued.Set();
            // Releasing queued lets 《青石巷的春天》 finish at index 1.
            Assert.Contains("1: image | 《青石巷的春天》\n", phone.Until("1: image | 《青石巷的春天》\n"));
            resumed.Set();
            // After both are released, a new 100-point download through link 6 must still start
            // and reach the shelf, so the queue was not left blocked.
            server.GiveBalance("u100001", 100);
            phone.Do("back");
            phone.Do("tap homeTileSellwell");
            phone.Until("link 6:");
            phone.Do("link 6");
            phone.Do("back");
            phone.Do("tap homeTileBookshelf");
            Assert.Contains("0: image | 《星河旅店》\n", phone.Until("0: image | 《星河旅店》\n"));
        }

        [Fact]
        public void BookInfoOfAQueuedCutOffOrRunningDownloadShowsAnUnknownAuthorAndTheDownloadStillCompletes()
        {
            using var server = new Server();
            using var held = new ManualResetEventSlim();
            // Holds the type=1 download for up to 5 s so the info page can be read while it runs.
            server.Log = line => { if (line.Contains("/r/download?type=1")) held.Wait(5000); };
            server.Start();
            var phone = Device.New(server);
            // A task list naming 《青石巷的春天》, its file and book 2000001 is written before launch so
            // the book appears as an unfinished download.
            Storage.Write("elleRiaTasks.tsk", System.Text.Encoding.UTF8.GetBytes("elleRiaTasks.tsk\n《青石巷的春天》\n《青石巷的春天》.ebk3\n2000001\n0\n"));
            Storage.Write("《青石巷的春天》.jpg", Catalog.Cover);
            phone.Launch();
            phone.Do("back");
            // Index 4 is behind the four sample books.
            Assert.Contains("4: image | 《青石巷的春天》 | 暂停 已完成0%", phone.Do("tap homeTileBookshelf"));
            // With no book file yet, the info page shows an unknown author.
            Assert.Contains("[txtBookAuthor] 作者：未知", phone.Do("menu itemsControl 4 查看进度"));
            phone.Do("back");
            // An empty file, the cut-off case, still shows an unknown publisher.
            Storage.Write("《青石巷的春天》.ebk3", new byte[0]);
            Assert.Contains("[txtBookPublishers] 出版商：未知", phone.Do("menu itemsControl 4 查看进度"));
            phone.Do("back");
            phone.Do("menu itemsControl 4 继续下载");
            // While the download runs and is held, the size is reported as not recognised.
            Assert.Contains("[txtBookSize] 文件大小：未识别大小。", phone.Do("menu itemsControl 4 查看进度"));
            Assert.Contains("4: image | 《青石巷的春天》 | 开始 已完成0%", phone.Do("back"));
            held.Set();
            phone.Until("4: image | 《青石巷的春天》\n");
            // After release the download completes and the book opens at chapter 1.
            Assert.Contains("这是《青石巷的春天》的第1章", phone.Do("tap itemsControl 4"));
        }

        [Fact]
        public void OnlineReadingFetchesTheHeadAndFirstChapterThenTheNextChapterWhileReading()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server);
            // Link 16 reads 《白鹭洲》 online.
            phone.Do("link 16");
            Assert.Contains("这是《白鹭洲》的第1章", phone.Until("这是《白鹭洲》的第1章"));
            // A single type=3 request brings what the first chapter needs.
            Assert.Equal(1, Count(server, "/r/download?type=3&bid=2000006"));
            Assert.Contains("这是《白鹭洲》的第2章", PageTo(phone, "这是《白鹭洲》的第2章"));
            // Turning to chapter 2 sends exactly one cp=2 request.
            Assert.Equal(1, Count(server, "key=4C2000006&feeUnit=10&cp=2"));
            // Leaving the reader shows the prompt about adding the book to the shelf.
            Assert.Contains("> message box: 提示： 喜欢本书就加入书架吧。", phone.Do("back"));
            phone.Do("back");
            Assert.Contains("0: image | 《白鹭洲》", phone.Do("tap homeTileBookshelf"));
        }

        [Fact]
        public void OnlineReadingABookChargedWithoutAskingPutsItOnTheShelfAfterAnotherBookWasRead()
        {
            using var server = new Server();
            server.Start();
            var phone = Device.AtHome(server);
            phone.Do("tap homeTileBookshelf");
            phone.Do("tap itemsControl 0");
            phone.Until("这是《近身保镖》的第1章");
            phone.Do("back");
            // A sample book is read first and the shelf returned to pivot 0 before entering the
            // store, which is the setup the test name describes.
            phone.Do("tap pivot1 0");
            phone.Do("tap homeTileSellwell");
            phone.Until("link 7:");
            // Same 5 s registration poll as InStore, needed because this path skipped it.
            for (int i = 0; i < 100 && server.GetAccount("u100001") == null; i++) Thread.Sleep(50);
            // 100 points covers 《星河旅店》, opened here by link 7 and charged without asking.
            server.GiveBalance("u100001", 100);
            phone.Do("link 7");
            phone.Until("这是《星河旅店》的第1章");
            phone.Do("answer cancel");
            // With cancel set, leaving must show no add-to-shelf prompt, yet the book must be on
            // the shelf.
            Assert.DoesNotContain("喜欢本书就加入书架吧", phone.Do("back"));
            phone.Do("back");
            Assert.Contains("《星河旅店》", phone.Do("tap homeTileBookshelf"));
        }

        [Fact]
        public void OnlineReadingOfAFreeBookThatAsksAndIsCancelledClosesTheLoadingOverlayAndLeavesNoBookOnTheShelf()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server);
            phone.Do("answer cancel");
            // Link 25 asks before reading a free book; the cancel set above must also remove the
            // loading text.
            string screen = phone.Do("link 25");
            Assert.Contains("> message box: 提示： 《南风驿》免费，确定下载吗？ [ok/cancel]", screen);
            Assert.DoesNotContain("正在加载", screen);
            // Quitting and restarting shows nothing was written to the shelf.
            phone.Do("quit");
            phone.Do("start");
            Assert.DoesNotContain("《南风驿》", phone.Do("tap homeTileBookshelf"));
        }

        [Fact]
        public void SerialSampleBookFetchesTheChaptersItDoesNotShipWhileItIsRead()
        {
            using var server = new Server();
            server.Start();
            var phone = Device.AtHome(server);
            phone.Do("tap homeTileBookshelf");
            phone.Do("tap itemsControl 0");
            phone.Do("appbar 目录");
            // Index 25 of the chapter list opens chapter 26 of 《近身保镖》 (book 1012717).
            phone.Do("tap chaptersListBox 25");
            phone.Until("这是《近身保镖》的第26章");
            Assert.Contains("这是《近身保镖》的第27章", PageTo(phone, "这是《近身保镖》的第27章"));
            // Paging to chapter 27 fetches it with exactly one type=2 cp=27 request.
            Assert.Equal(1, Count(server, "/r/download?type=2&bid=1012717&cp=27"));
        }

        /// <summary>The serial sample book open on its chapter 26, its chapter 27 fetched on the way.</summary>
        private static Phone InSerialBook(Server server)
        {
            var phone = Device.AtHome(server);
            phone.Do("tap homeTileBookshelf");
            phone.Do("tap itemsControl 0");
            phone.Do("appbar 目录");
            phone.Do("tap chaptersListBox 25");
            // Polls up to 5 s for the cp=27 request made on opening chapter 26, then waits a
            // second before the test acts.
            for (int i = 0; i < 100 && Count(server, "/r/download?type=2&bid=1012717&cp=27") == 0; i++) Thread.Sleep(50);
            phone.Do("wait 1");
            return phone;
        }

        /// <summary>A server under maintenance: every request gets its notice (the proxy address to give the app).</summary>
        private static string Maintenance()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the proxy address.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            System.Threading.Tasks.Task.Run(() =>
            {
                byte[] notice = System.Text.Encoding.UTF8.GetBytes("系统正在维护，请稍后再试。");
                // The loop has no exit, so the accept task stays alive for the rest of the test
                // process.
                while (true)
                    using (var client = listener.AcceptTcpClient())
                    using (var net = client.GetStream())
                    {
                        // Reads header lines up to the blank line ending the request head; any
                        // body is not read.
                        for (var reader = new System.IO.StreamReader(net); reader.ReadLine() != ""; ) { }
                        // Content-Length counts the notice's UTF-8 bytes, not its characters.
                        net.Write(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + notice.Length + "\r\nConnection: close\r\n\r\n"));
                        net.Write(notice);
                    }
            });
            return "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void SerialBookTurnsOnToTheNextChapterOnceTheChapterCountIsNoLongerAMaintenanceNotice()
        {
            using var server = new Server();
            server.Start();
            var phone = InSerialBook(server);
            Through(Maintenance());
            // Chapter 27 is already stored, so the turn shows it even under maintenance, while the
            // fetch made for the next chapter fails.
            Assert.Contains("这是《近身保镖》的第27章", phone.Do("tap bookViewer 400 100"));
            phone.Until("下载失败");
            phone.Do("tap bookViewer 400 100");
            phone.Do("wait 1");
            Through(server.ProxyUrl);
            // Once the proxy is back on server, paging must reach chapter 28, so the notice was
            // not kept as a chapter count.
            Assert.Contains("这是《近身保镖》的第28章", PageTo(phone, "这是《近身保镖》的第28章"));
        }

        [Fact]
        public void SerialBookMissingAChapterStaysOpenWhenPagingBackGetsAMaintenanceNoticeForTheChapterCount()
        {
            var phone = Device.AtHome();
            Through(Maintenance());
            StoreBook book = Catalog.Find(1012717);
            // Writes the first 26 chapters of book 1012717 except the one whose Index is 1,
            // leaving a gap in the stored book.
            Storage.Write(book.FileName, Ebk3Writer.Book(book.Name, book.Author, book.Publisher, book.Chapters.Take(26).Where(c => c.Index != 1)));
            phone.Do("tap homeTileBookshelf");
            phone.Do("tap itemsControl 0");
            phone.Until("下载失败");
            phone.Do("appbar 目录");
            phone.Do("tap chaptersListBox 1");
            // Tapping the left-hand side at x 100 with the count request answered by the notice;
            // the reader must stay open and show chapter 3.
            phone.Do("tap bookViewer 100 100");
            Assert.Contains("这是《近身保镖》的第3章", phone.Do("wait 1"));
        }

        [Fact]
        public void SerialBookWaitsForAChapterStillComingAfterTheChapterBeforeWasFetchedOnTheTurn()
        {
            using var server = new Server();
            using var arrived = new ManualResetEventSlim();
            using var held = new ManualResetEventSlim();
            // Signals arrived when the cp=29 request comes in and holds it for up to 5 s.
            server.Log = line => { if (line.Contains("cp=29")) { arrived.Set(); held.Wait(5000); } };
            server.Start();
            var phone = InSerialBook(server);
            // A proxy at loopback port 9, where the test runs no server, makes the requests
            // started on this turn fail.
            Through("http://127.0.0.1:9");
            Assert.Contains("这是《近身保镖》的第27章", phone.Do("tap bookViewer 400 100"));
            phone.Do("wait 1");
            Through(server.ProxyUrl);
            Assert.Contains("这是《近身保镖》的第28章", PageTo(phone, "这是《近身保镖》的第28章"));
            arrived.Wait(5000);
            // With cp=29 held, turning onto chapter 29 must show the waiting text, then the
            // chapter once released.
            Assert.Contains("下载中,请稍候...", phone.Do("tap bookViewer 400 100"));
            held.Set();
            Assert.Contains("这是《近身保镖》的第29章", phone.Until("这是《近身保镖》的第29章"));
        }

        [Fact]
        public void UpdateTileCountsTheSerialBookWithNewChaptersAndTheUpdatePageListsAndChecksIt()
        {
            using var server = new Server();
            server.Start();
            var phone = Device.AtHome(server);
            // A fresh home page counts no updated books.
            Assert.Contains("[homeTileUpdate] 0 | 更新", phone.Do("wait 1"));
            phone.Do("tap homeTileBookshelf");
            phone.Do("tap itemsControl 0");
            phone.Until("这是《近身保镖》的第1章");
            phone.Do("back");
            phone.Do("quit");
            phone.Do("start");
            // After reading the serial book and restarting, the launch check counts it as having
            // new chapters.
            Assert.Contains("[homeTileUpdate] 1 | 更新", phone.Until("[homeTileUpdate] 1 | 更新"));
            Assert.Contains("[itemsControl] list:\n  0: 《近身保镖》\napp bar: [全部更新]", phone.Do("tap homeTileUpdate"));
            phone.Do("appbar 全部更新");
            // Update all reports the one book it updated.
            Assert.Contains("toast: 提示：更新了1本书。", phone.Until("更新了1本书"));
        }

        [Fact]
        public void UpdateCheckAtLaunchIgnoresAMaintenanceNoticeForTheChapterCount()
        {
            var phone = Device.New();
            Through(Maintenance());
            phone.Launch();
            phone.Do("back");
            // At launch the maintenance notice must not be taken as new chapters, so the count
            // stays 0.
            Assert.Contains("[homeTileUpdate] 0 | 更新", phone.Do("wait 1"));
        }

        [Fact]
        public void UpdateAllEndsItsCheckWhenNoBookInfoCanBeRead()
        {
            var phone = Device.AtHome();
            // Empties every sample book's .info file, so update all has nothing to check.
            foreach (string info in new[] { "《金陵十三钗》.info", "《看懂世界格局的第一本书2》.info", "《近身保镖》.info", "《三个皇上一个妃》.info" })
                Storage.Write(info, new byte[0]);
            phone.Do("tap homeTileUpdate");
            string screen = phone.Do("appbar 全部更新");
            Assert.Contains("toast: 提示：没有需要更新的书。", screen);
            // It must finish with the toast and without a progress display.
            Assert.DoesNotContain("progress:", screen);
        }

        [Fact]
        public void UpdateAllSumsUpWhenOneChapterCountRequestFails()
        {
            using var server = new Server();
            server.Start();
            var phone = Device.AtHome(server);
            phone.Do("tap homeTileBookshelf");
            phone.Do("tap itemsControl 0");
            phone.Until("这是《近身保镖》的第1章");
            phone.Do("back");
            phone.Do("tap pivot1 0");
            // Log throws an IOException on the chaptersCount request for book 1025118, yet update
            // all must still report the other book.
            server.Log = line => { if (line.Contains("chaptersCount?bid=1025118")) throw new System.IO.IOException("connection lost"); };
            phone.Do("tap homeTileUpdate");
            phone.Do("appbar 全部更新");
            Assert.Contains("toast: 提示：更新了1本书。", phone.Until("更新了1本书"));
        }

        [Fact]
        public void FeedbackWithoutTextIsRefusedAndSentTextGetsTheServersAnswer()
        {
            using var server = new Server();
            server.Start();
            var phone = Device.AtHome(server);
            phone.Do("tap HelpCenter");
            phone.Do("tap FeedBack");
            // Sending with no text is refused with a toast and nothing is sent.
            Assert.Contains("toast: 提示：请输入反馈内容。", phone.Do("appbar 发送"));
            phone.Do("type txtContent 书架很好用");
            phone.Do("type QQ 12345");
            phone.Do("appbar 发送");
            Assert.Contains("toast: 提示：您的反馈发送成功。", phone.Until("您的反馈发送成功"));
            // The server records the content and QQ as typed, and the contact field keeps its
            // default text.
            Assert.Equal(("书架很好用", "12345", "建议输入您的手机号或Email"), (server.Feedbacks.Single().Content, server.Feedbacks.Single().QQ, server.Feedbacks.Single().Contact));
        }
    }
}
