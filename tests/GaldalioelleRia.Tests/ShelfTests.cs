/*
 * Exercises the bookshelf through the simulated phone: categories, pin tiles, deletion, book info,
 * search, the help centre, and leaving and returning. Most tests start from OnShelf, the shelf
 * reached from the home page on an emptied storage, and assert on the screen text each Do command
 * returns. Stored looks into isolated storage directly, for files that a screen cannot show.
 */
using System.IO.IsolatedStorage;
using System.Text;
using Galdalio.elleRia.BookView;
using PhoneHost;
using Xunit;

namespace GaldalioelleRia.Tests
{
    public class ShelfTests
    {
        private static bool Stored(string name)
        {
            // Opens the application's user store on each call and disposes it once the existence
            // check returns.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) return store.FileExists(name);
        }

        private static Phone OnShelf()
        {
            var phone = Device.AtHome();
            phone.Do("tap homeTileBookshelf");
            return phone;
        }

        [Fact]
        public void CategoryIsAddedRenamedGivenBooksAndDeleted()
        {
            var phone = OnShelf();
            phone.Do("appbar 分类");
            // Entry 3 starts a new category; an empty name and the taken name 小说 are both refused,
            // and the accepted one takes entry 3, selected, with the default cover.
            phone.Do("tap itemsControlBookType 3");
            Assert.Contains("message box: 名字不能为空。", phone.Do("appbar 确定"));
            phone.Do("type textBoxBookTypeName 小说");
            Assert.Contains("message box: 名字已存在，请换其他名字。", phone.Do("appbar 确定"));
            phone.Do("type textBoxBookTypeName 历史");
            Assert.Contains("3: (selected) image /Images/typecover.jpg | 历史", phone.Do("appbar 确定"));
            // Renaming through the context menu uses the same name box and OK.
            phone.Do("menu itemsControlBookType 3 重命名");
            phone.Do("type textBoxBookTypeName 科幻");
            Assert.Contains("| 科幻", phone.Do("appbar 确定"));

            phone.Do("appbar 书架");
            // Book 1 is filed through its menu, and books 0 and 2 together in edit mode; the
            // category then lists all three.
            phone.Do("menu itemsControl 1 分类至");
            phone.Do("tap listBoxBookType 3");
            phone.Do("appbar 编辑");
            phone.Do("tap itemsControl 0");
            phone.Do("tap itemsControl 2");
            phone.Do("appbar 分类至");
            phone.Do("tap listBoxBookType2 3");
            phone.Do("appbar 分类");
            Assert.Contains("[listBoxBooksById] list:\n  0: image | 《近身保镖》\n  1: image | 《金陵十三钗》\n  2: image | 《看懂世界格局的第一本书2》\n", phone.Do("tap itemsControlBookType 3") + "\n");

            phone.Do("back");
            // Deleting the category drops it from the list and resets the book's BookTypeId to 0.
            Assert.DoesNotContain("科幻", phone.Do("menu itemsControlBookType 3 删除"));
            Assert.Equal(0, new BookInfoOpera().LoadInfo("《金陵十三钗》.ebk3").BookTypeId);
        }

        [Fact]
        public void BuiltInCategoriesAndTakenNamesCannotBeRenamed()
        {
            var phone = OnShelf();
            phone.Do("appbar 分类");
            // Entries 0 and 3 refuse renaming and deletion with a toast; renaming entry 2 to a
            // taken name or to nothing is refused, as for new ones.
            Assert.Contains("toast: 提示：此类不能操作。", phone.Do("menu itemsControlBookType 0 重命名"));
            Assert.Contains("toast: 提示：此类不能删除。", phone.Do("menu itemsControlBookType 3 删除"));
            phone.Do("menu itemsControlBookType 2 重命名");
            phone.Do("type textBoxBookTypeName 连载");
            Assert.Contains("message box: 名字已存在，请换其他名字。", phone.Do("appbar 确定"));
            phone.Do("type textBoxBookTypeName");
            Assert.Contains("message box: 名字不能为空。", phone.Do("appbar 确定"));
        }

        [Fact]
        public void DeletedBooksLoseFileInfoCoverAndStartTile()
        {
            var phone = OnShelf();
            // Pinning books 1 and 0 lists two start tiles; cancelling the first delete leaves book
            // 1 on the shelf.
            phone.Do("menu itemsControl 1 钉到首页");
            Assert.Contains("start tiles: 0: 《金陵十三钗》  1: 《近身保镖》", phone.Do("menu itemsControl 0 钉到首页"));
            phone.Do("answer cancel");
            Assert.Contains("1: image | 《金陵十三钗》", phone.Do("menu itemsControl 1 删除"));

            // Book 1 then goes through its menu and two more go in edit mode, leaving one book and
            // no tiles.
            phone.Do("menu itemsControl 1 删除");
            phone.Do("appbar 编辑");
            phone.Do("tap itemsControl 0");
            phone.Do("tap itemsControl 2");
            string screen = phone.Do("appbar 删除");
            Assert.Contains("[itemsControl] list:\n  0: image | 《看懂世界格局的第一本书2》\napp bar", screen);
            Assert.DoesNotContain("start tiles", screen);
            // Each deleted book loses its file, info and cover, and the pinned one loses its tile
            // image under Shared/ShellContent; the remaining book keeps its file.
            foreach (string gone in new[] { "《金陵十三钗》.ebk3", "《金陵十三钗》.info", "《金陵十三钗》.jpg", "《近身保镖》.ebk3", "《三个皇上一个妃》.info", "Shared/ShellContent/《近身保镖》.jpg" })
                Assert.False(Stored(gone), gone);
            Assert.True(Stored("《看懂世界格局的第一本书2》.ebk3"));
        }

        [Fact]
        public void PinnedBookOpensInTheReaderFromItsStartTileAndBackLeadsToTheShelf()
        {
            var phone = OnShelf();
            phone.Do("menu itemsControl 1 钉到首页");
            phone.Do("quit");
            // Started from tile 0, the app opens the reader straight away; back leads to MainPage,
            // and a second back closes the application.
            phone.Do("tile 0");
            Assert.Contains("《金陵十三钗》的第1章", phone.Until("== /View/BookReader.xaml?FromPage=Fixed"));
            Assert.StartsWith("== /MainPage.xaml", phone.Do("back"));
            Assert.EndsWith("the application closed", phone.Do("back"));
        }

        [Fact]
        public void PinningABookKeepsTheTileOfABookWhoseFileNameStartsWithItsOwn()
        {
            var phone = Device.New();
            Storage.Write("信.txt", Encoding.UTF8.GetBytes(TxtBookTests.Book(1)));
            // Both files show as 信, and 信.txt.txt begins with 信.txt; pinning entry 4 twice more
            // must still leave both tiles.
            Storage.Write("信.txt.txt", Encoding.UTF8.GetBytes(TxtBookTests.Book(1)));
            phone.Launch();
            phone.Do("back");
            phone.Do("tap homeTileBookshelf");
            phone.Do("menu itemsControl 4 钉到首页");
            Assert.Contains("start tiles: 0: 信  1: 信", phone.Do("menu itemsControl 5 钉到首页"));
            phone.Do("menu itemsControl 4 钉到首页");
            Assert.Contains("start tiles: 0: 信  1: 信", phone.Do("menu itemsControl 4 钉到首页"));
        }

        [Fact]
        public void BookInfoShowsTheEbk3HeaderAndTheTxtFileWithItsLastReading()
        {
            var phone = Device.New();
            Storage.Write("信.txt", Encoding.UTF8.GetBytes(TxtBookTests.Book(3)));
            phone.Launch();
            phone.Do("back");
            phone.Do("tap homeTileBookshelf");
            // The ebk3 book's info comes from its header: author, publisher and format.
            string screen = phone.Do("menu itemsControl 1 查看进度");
            Assert.Contains("[txtBookAuthor] 作者：示例作者丙\n[txtBookPublishers] 出版商：示例出版社", screen);
            Assert.Contains("[txtBookFormat] 格式：ebk3", screen);

            phone.Do("back");
            // The txt book is opened once so that it has a last reading time; its info shows name,
            // format, 1KB size and that time, yet no .info file is written for it.
            phone.Do("tap itemsControl 4");
            phone.Until("== /View/BookReader.xaml");
            phone.Do("back");
            screen = phone.Do("menu itemsControl 4 查看进度");
            Assert.Contains("[txtBookName] 书名：信", screen);
            Assert.Contains("[txtBookFormat] 格式：txt", screen);
            Assert.Contains("[txtBookSize] 文件大小：1KB", screen);
            Assert.Matches(@"最近阅读时间：\d", screen);
            Assert.False(Stored("信.info"));
        }

        [Fact]
        public void SearchFindsADownloadedBookAndBackFromTheReaderReturnsToTheSearch()
        {
            var phone = OnShelf();
            phone.Do("appbar 搜索");
            // A keyword with no match shows the empty message; 金陵 finds the sample book at entry
            // 0.
            Assert.Contains("[textBlock2] 未搜到您要的书。", phone.Do("type textBoxKeyWord 红楼"));
            Assert.Contains("[itemsControl] list:\n  0: image | 《金陵十三钗》\n", phone.Do("type textBoxKeyWord 金陵") + "\n");
            phone.Do("tap itemsControl 0");
            // A book opened from search returns there on back, and the next back reaches the
            // shelf.
            Assert.Contains("《金陵十三钗》的第1章", phone.Until("== /View/BookReader.xaml?FromPage=SearchPage"));
            Assert.StartsWith("== /View/SearchBook.xaml", phone.Do("back"));
            Assert.Contains("[itemsControl] list:\n  0: image | 《近身保镖》", phone.Do("back"));
        }

        [Fact]
        public void HelpCentreOpensFeedbackTheWebsiteAndTheGuide()
        {
            var phone = Device.AtHome();
            phone.Do("tap HelpCenter");
            // Help centre entries open feedback, the website through a browser task, and the
            // guide, whose first pivot is the shelf; back from the guide returns to the help
            // centre.
            Assert.StartsWith("== /View/FeedBack.xaml", phone.Do("tap FeedBack"));
            phone.Do("back");
            phone.Do("tap About");
            Assert.Contains("> web browser task: http://www.readerhome.example", phone.Do("tap ContentPanel"));
            phone.Do("back");
            Assert.StartsWith("== /View/Help.xaml\npivot: *书架*  阅读  书城", phone.Do("tap Help"));
            Assert.StartsWith("== /View/HelpCenter.xaml", phone.Do("back"));
        }

        [Fact]
        public void ClosingAndTombstoningKeepTheDownloadTasksAndActivationRestoresTheShelf()
        {
            const string task = "elleRiaTasks.tsk\n《新书》\n《新书》.ebk3\n1012717\n42\n";
            var phone = Device.New();
            Storage.Write("elleRiaTasks.tsk", Encoding.UTF8.GetBytes(task));
            phone.Launch();
            phone.Do("back");
            foreach (string leave in new[] { "deactivate", "quit" })
            {
                // The file is emptied before each way of leaving, so finding the task text again
                // proves the application rewrote it on deactivate and on quit.
                Storage.Write("elleRiaTasks.tsk", new byte[0]);
                phone.Do(leave);
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var reader = new System.IO.StreamReader(store.OpenFile("elleRiaTasks.tsk", System.IO.FileMode.Open)))
                    Assert.Equal(task, reader.ReadToEnd());
                phone.Do(leave == "quit" ? "start" : "activate");
                // After activation or a fresh start, the download appears on pivot 1 after
                // 《三个皇上一个妃》.
                Assert.Contains("3: image | 《三个皇上一个妃》\n  4: 《新书》", phone.Do("tap pivot1 1"));
            }

            // A page turn (19.09%) must come back unchanged after deactivation, also from the
            // chapter list, where back returns to that page and the next turn gives 37.50%.
            phone.Do("tap itemsControl 1");
            string page = phone.Do("tap bookViewer 400 100");
            Assert.Contains("  19.09%", page);
            phone.Do("deactivate");
            Assert.Equal(page, phone.Do("activate"));
            phone.Do("appbar 目录");
            phone.Do("deactivate");
            phone.Do("activate");
            Assert.Equal(page, phone.Do("back"));
            Assert.Contains("  37.50%", phone.Do("tap bookViewer 400 100"));
            Assert.Contains("== /MainPage.xaml", phone.Do("back"));
        }
    }
}
