using System.Linq;
using System.Threading;
using BookServer;
using PhoneHost;
using Xunit;

namespace GaldalioelleRia.Tests
{
    public class StoreTests
    {
        private const string App = "http://app.bookcloud.example/zybook/u/p/";

        /// <summary>The home page with the store's first section open; the phone auto-registered as u100001.</summary>
        private static Phone InStore(Server server, string tile = "homeTileSellwell")
        {
            var phone = Device.AtHome(server);
            phone.Do("tap " + tile);
            phone.Until("link 0:");
            for (int i = 0; i < 100 && server.GetAccount("u100001") == null; i++) Thread.Sleep(50);
            return phone;
        }

        private static int Count(Server server, string part) => server.Requests.Count(r => r.Contains(part));

        [Fact]
        public void StoreSectionsSearchAndPersonalCentreWithBackRefreshAndHome()
        {
            using var server = new Server();
            server.Start();
            var phone = InStore(server, "homeTileNv");
            Assert.Contains("\"女生频道\"", phone.Do("screen"));
            Assert.Contains("link 0: 下载《青石巷的春天》 林晚舟（免费）", phone.Do("screen"));
            phone.Do("appbar 搜索");
            Assert.Contains("\"搜索\"", phone.Until("\"搜索\""));
            phone.Do("appbar 个人中心");
            Assert.Contains("link 0: 登录 reader01", phone.Until("link 0: 登录 reader01"));
            Assert.Contains("\"搜索\"", phone.Do("appbar 返回"));
            Assert.Contains("\"女生频道\"", phone.Do("appbar 返回"));
            Assert.Contains("[返回 (disabled)]", phone.Do("screen"));
            int pages = Count(server, "book.php?key=4B101");
            phone.Do("appbar 刷新");
            Assert.True(Count(server, "book.php?key=4B101") > pages);
            Assert.StartsWith("== /MainPage.xaml", phone.Do("appbar 首页"));
            Assert.Contains("\"男生频道\"", phone.Do("tap homeTileNan"));

            phone.Do("quit");
            Assert.Equal(App + "search.php?key=1S1", Device.SavedSettings()["searchUrl"]);
            Assert.Equal(App + "book.php?key=4B4", Device.SavedSettings()["ManUrl"]);
        }
    }
}
