/*
 * Tests for loading and paging text books. Most tests reset storage, write a file's raw bytes,
 * load it with CommonHelper.ReadBook and then build a TxtPageProvider from
 * CurrentBookInfo.bookinfo, so that shared state must be set before the provider is made. Pages
 * are checked against the source text, with line breaks and spaces removed, to show that no
 * characters are lost or repeated. Another test checks that Encod identifies UTF-16 files by their
 * byte-order mark.
 */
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

        /// <summary>
        /// Spaces are stripped here and from the expected text alike, so comparisons ignore them
        /// entirely.
        /// </summary>
        internal static string PageText(FrameworkElement page) =>
            string.Concat(((StackPanel)page).Children.OfType<TextBlock>().Select(t => t.Text)).Replace(" ", "");

        [Fact]
        public void Utf16TxtBookIsConvertedSplitIntoChaptersAndPaged()
        {
            Storage.Fresh();
            Encoding e = Encoding.Unicode;
            // The UTF-16 little-endian preamble is prepended, so the file starts with a byte-order
            // mark.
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

        /// <summary>
        /// Code pages 1200 and 1201 are UTF-16 little- and big-endian. The first case begins with
        /// U+4EFF, whose low byte is FF. The last case is a file holding only the preamble.
        /// </summary>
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

        [Fact]
        public void AConvertedBookWhoseFirstCharacterEndsInByteFFReadsTheSameWhenOpenedAgain()
        {
            Storage.Fresh();
            // UTF8.GetBytes adds no preamble, but the encoded U+FEFF yields the same leading
            // bytes. The expected page text keeps that character.
            Storage.Write("仿.txt", Encoding.UTF8.GetBytes("\uFEFF仿佛山中来信。完"));
            // The second pass opens the book as the first pass left it, and must read identically.
            for (int open = 0; open < 2; open++)
            {
                CommonHelper.ReadBook("仿.txt");
                Assert.Equal("\uFEFF仿佛山中来信。完", PageText(new TxtPageProvider(CurrentBookInfo.bookinfo, new Theme()).GetPage(0, 0)));
            }
        }

        [Fact]
        public void APageEndingBeforeTheBooksLastLineBreakEndsAtTheBooksEnd()
        {
            Storage.Fresh();
            Storage.Write("桥.txt", Encoding.Unicode.GetBytes("\uFEFF" + string.Concat(Enumerable.Repeat("溪水绕过石桥。\r\n", 14))));
            CommonHelper.ReadBook("桥.txt");
            var info = (PageInfo)new TxtPageProvider(CurrentBookInfo.bookinfo, new Theme()).GetPage(0, 0).Tag;
            // All 14 short lines fit on one page. The trailing CRLF must still count, so EndIndex
            // reaches TotalCharacterCount.
            Assert.True(info.IsLastPage);
            Assert.Equal(CurrentBookInfo.bookinfo.TotalCharacterCount, info.EndIndex);
        }

        [Fact]
        public void PagesForwardAndBackHoldEveryCharacterWhenParagraphsEndWithALoneNewline()
        {
            Storage.Fresh();
            string book = "\uFEFF" + string.Concat(Enumerable.Repeat("Lamps shine by the stone bridge.\n", 30));
            Storage.Write("灯.txt", Encoding.Unicode.GetBytes(book));
            CommonHelper.ReadBook("灯.txt");
            var provider = new TxtPageProvider(CurrentBookInfo.bookinfo, new Theme());
            FrameworkElement page = provider.GetPage(0, 0);
            string forward = PageText(page);
            for (var info = (PageInfo)page.Tag; !info.IsLastPage; info = (PageInfo)page.Tag)
                forward += PageText(page = provider.GetPage(info.EndIndex, info.EndChapterIndex));
            string back = PageText(page);
            // Walks back from the last page, prepending each earlier page. Both walks must equal
            // the source exactly.
            for (var info = (PageInfo)page.Tag; !info.IsFirstPage; info = (PageInfo)page.Tag)
                back = PageText(page = provider.GetPrevPage(info.StartIndex, info.ChapterIndex)) + back;
            Assert.Equal(book.Replace("\n", "").Replace(" ", ""), forward);
            Assert.Equal(book.Replace("\n", "").Replace(" ", ""), back);
        }
    }
}
