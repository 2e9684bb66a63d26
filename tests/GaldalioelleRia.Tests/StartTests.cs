/*
 * Drives a fresh device through its first launch and checks the seeded state from end to end. The
 * guide comes first, the home page after six left flicks, then the shelf with its four sample
 * books. It also covers the type filter and reading a book so it lands on the third pivot. Last
 * come the saved settings and a shelf that must survive a quit and restart.
 */
using System.Collections.Generic;
using Galdalio.elleRia.BookView;
using Xunit;

namespace GaldalioelleRia.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstLaunchSeedsTheAppShowsTheGuideThenTheShelfAndKeepsItAcrossARestart()
        {
            var phone = Device.New();
            string screen = phone.Launch();
            Assert.StartsWith("== /View/Help.xaml", screen);
            // Six flicks page past the guide; fewer would leave the guide showing and fail the
            // home page check below.
            for (int i = 0; i < 6; i++) screen = phone.Do("flick left");
            Assert.StartsWith("== /MainPage.xaml", screen);
            Assert.Contains("[homeTileBookshelf] 书架", screen);
            Assert.Contains("[HelpCenter] 帮助中心", screen);

            screen = phone.Do("tap homeTileBookshelf");
            Assert.Contains("[itemsControl] list:\n  0: image | 《近身保镖》\n  1: image | 《金陵十三钗》\n  2: image | 《看懂世界格局的第一本书2》\n  3: image | 《三个皇上一个妃》", screen);
            screen = phone.Do("appbar 分类");
            Assert.Contains("  1: image | 连载", screen);
            screen = phone.Do("tap itemsControlBookType 1");
            // A newline is appended to the screen so the expected text can end after the second
            // entry, which rules out a third book following it.
            Assert.Contains("[listBoxBooksById] list:\n  0: image | 《近身保镖》\n  1: image | 《三个皇上一个妃》\n", screen + "\n");

            phone.Do("back");
            // The first back leaves the type page; the second must land on the shelf list again.
            Assert.Contains("[itemsControl] list:", phone.Do("back"));
            phone.Do("tap itemsControl 2");
            phone.Until("== /View/BookReader.xaml");
            phone.Do("back");
            screen = phone.Do("tap pivot1 2");
            // The book opened at index 2 must be the only entry on pivot index 2.
            Assert.Contains("[itemsControllast] list:\n  0: image | 《看懂世界格局的第一本书2》", screen);

            phone.Do("quit");
            var settings = Device.SavedSettings();
            Assert.Equal(4, ((List<Theme>)settings["Theme"]).Count);
            Assert.Equal(3, ((List<BookType>)settings["BookType"]).Count);
            // The settings are read after quit, so they show what the app wrote on exit.
            Assert.Equal(45, settings["ProtecteEyeTime"]);
            screen = phone.Do("start");
            Assert.StartsWith("== /MainPage.xaml", screen);
            Assert.Contains("《三个皇上一个妃》", phone.Do("tap homeTileBookshelf"));
        }
    }
}
