using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Galdalio.elleRia.BookView;
using Xunit;

namespace GaldalioelleRia.Tests
{
    public class TxtBookTests
    {
        internal static string Book(int chapters)
        {
            var text = new StringBuilder();
            for (int i = 1; i <= chapters; i++)
                text.Append("第" + i + "章 山中来信\r\n" + string.Concat(Enumerable.Repeat("溪水绕过石桥，灯火在窗前摇动。", 20)) + "\r\n");
            return text.ToString();
        }

        internal static string PageText(FrameworkElement page) =>
            string.Concat(((StackPanel)page).Children.OfType<TextBlock>().Select(t => t.Text)).Replace(" ", "");

        [Fact]
        public void Utf16TxtBookIsConvertedSplitIntoChaptersAndPaged()
        {
            Storage.Fresh();
            Encoding e = Encoding.Unicode;
            Storage.Write("信.txt", e.GetPreamble().Concat(e.GetBytes(Book(3))).ToArray());

            Assert.True(CommonHelper.ReadBook("信.txt"));
            var provider = new TxtPageProvider(CurrentBookInfo.bookinfo, new Theme());

            Assert.Equal(new[] { "第1章 山中来信", "第2章 山中来信", "第3章 山中来信" }, CurrentBookInfo.bookinfo.Chapters.Select(c => c.Title));
            FrameworkElement first = provider.GetPage(0, 0);
            Assert.StartsWith("第1章山中来信溪水绕过石桥", PageText(first));
            var info = (PageInfo)first.Tag;
            string next = PageText(provider.GetPage(info.EndIndex, info.EndChapterIndex));
            Assert.NotEmpty(next);
            Assert.StartsWith(PageText(first) + next, Book(3).Replace("\r\n", "").Replace(" ", ""));
        }

        [Theory]
        [InlineData(1200, "仿佛山中来信")]
        [InlineData(1201, "山中来信")]
        [InlineData(1200, "")]
        public void Utf16IsFoundByItsByteOrderMarkWhateverTheFirstCharacter(int codePage, string text)
        {
            Encoding e = Encoding.GetEncoding(codePage);
            byte[] file = e.GetPreamble().Concat(e.GetBytes(text)).ToArray();
            Assert.Equal(codePage, Encod.GetType(new MemoryStream(file)).CodePage);
            Assert.Equal(codePage, Encod.GetEncoding(new MemoryStream(file)).CodePage);
        }
    }
}
