/*
 * Drives the reader through the simulated phone, asserting on the screen text each Do command
 * returns, and in two tests calls PageProvider directly. Ten tests begin with InBook on the sample
 * book; the others first write their own ebk3 or txt books into an emptied storage. Positions are
 * checked by exact page lines and the progress percentage. Persistence is checked by quitting and
 * restarting, or by reading back the saved IsolatedStorageSettings.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BookServer;
using Galdalio.elleRia.BookView;
using PhoneHost;
using Xunit;

namespace GaldalioelleRia.Tests
{
    public class ReadingTests
    {
        /// <summary>The sample book 《金陵十三钗》 (eight short chapters) open in the reader on its first page.</summary>
        private static Phone InBook(out string screen)
        {
            var phone = Device.AtHome();
            phone.Do("tap homeTileBookshelf");
            screen = phone.Do("tap itemsControl 1");
            return phone;
        }

        [Fact]
        public void Ebk3BookTurnsPagesAcrossChapterEndsShowsProgressAndClockAndKeepsItsPlace()
        {
            var phone = InBook(out string screen);
            // A left-half tap (x 100) on the first page cannot go back and raises a message box; a
            // one second wait then shows a two-digit hh:mm clock line.
            Assert.Contains("  0.00%", screen);
            Assert.Contains("> message box: 已经是第一页了。", phone.Do("tap bookViewer 100 100"));
            Assert.Matches(new Regex(@"\n  \d\d:\d\d\n"), phone.Do("wait 1"));

            // A right-half tap (x 400) turns one page, which runs from chapter 1's end into
            // chapter 2, at 19.09%; a left flick goes on forward and a right flick returns.
            screen = phone.Do("tap bookViewer 400 100");
            Assert.Contains("  《金陵十三钗》\n  一盏盏亮起来。\n         这是《金陵十三钗》的第2章，", screen);
            Assert.Contains("  19.09%", screen);
            Assert.Contains("第4章", phone.Do("flick left"));
            Assert.Contains("  19.09%", phone.Do("flick right"));

            // Quitting and starting again must reopen the book on the page it was left at.
            phone.Do("back");
            phone.Do("quit");
            phone.Do("start");
            phone.Do("tap homeTileBookshelf");
            Assert.Contains("  一盏盏亮起来。\n", phone.Do("tap itemsControl 1"));
        }

        [Fact]
        public void Ebk3PagesForwardAndBackHoldEveryCharacterWhicheverLineBreakEndsAChapter()
        {
            Storage.Fresh();
            // Each chapter is 4 + 300 characters plus one ending, \n, \r or \r\n in turn, so every
            // line-break style closes a chapter.
            var chapters = new[] { "\n", "\r", "\r\n" }.Select((end, i) => new Ebk3Chapter { Index = i, Name = "第" + (i + 1) + "章", Text = "第" + (i + 1) + "章。" + new string('雨', 300) + end }).ToList();
            Storage.Write("雨.ebk3", Ebk3Writer.Book("雨", "作者", "出版社", chapters));
            CommonHelper.ReadBook("雨.ebk3");
            CurrentBookInfo.bookinfo.TotalChapters = 3;
            var provider = new PageProvider(CurrentBookInfo.bookinfo, new Theme(), b => { }, b => { });
            // Chapter starts step by 305: chapter 1 is 4 + 300 + 1 ('\n') and chapter 2 is 4 + 300
            // + 1 ('\r'), giving 0, 305, 610.
            Assert.Equal(new[] { 0, 305, 610 }, CurrentBookInfo.bookinfo.Chapters.Select(c => c.CharacterIndex));
            // Joined pages must equal the chapters with only their trailing breaks trimmed, with
            // nothing lost or repeated.
            string book = string.Concat(chapters.Select(c => c.Text.Trim()));

            // Each next page starts at the last one's EndIndex and EndChapterIndex, until
            // IsLastPage.
            var page = provider.GetPage(0, 0);
            string forward = TxtBookTests.PageText(page);
            for (var info = (PageInfo)page.Tag; !info.IsLastPage; info = (PageInfo)page.Tag)
                forward += TxtBookTests.PageText(page = provider.GetPage(info.EndIndex, info.EndChapterIndex));
            // From that last page, GetPrevPage at StartIndex and ChapterIndex gives each earlier
            // page, which is prepended, until IsFirstPage.
            string back = TxtBookTests.PageText(page);
            for (var info = (PageInfo)page.Tag; !info.IsFirstPage; info = (PageInfo)page.Tag)
                back = TxtBookTests.PageText(page = provider.GetPrevPage(info.StartIndex, info.ChapterIndex)) + back;
            Assert.Equal(book, forward);
            Assert.Equal(book, back);
        }

        [Fact]
        public void Ebk3PageBackToAChapterStartWhoseEarlierChapterIsNotFetchedYetKeepsToThatChapter()
        {
            Storage.Fresh();
            // Only chapters with indices 0 and 2 are written, while three chapters are declared
            // below, so chapter 1 is absent from the file.
            var chapters = new[] { new Ebk3Chapter { Index = 0, Name = "第1章", Text = "第1章。" + new string('雨', 600) + "\r\n" }, new Ebk3Chapter { Index = 2, Name = "第3章", Text = "第3章。" + new string('雪', 100) + "\r\n" } };
            Storage.Write("雪.ebk3", Ebk3Writer.Book("雪", "作者", "出版社", chapters));
            CommonHelper.ReadBook("雪.ebk3");
            CurrentBookInfo.bookinfo.TotalChapters = 3;
            var provider = new PageProvider(CurrentBookInfo.bookinfo, new Theme(), b => { }, b => { });

            // Paging back from 40 characters into the third chapter must stop at its start and not
            // reach the absent chapter: the page is its heading plus 34 characters, and
            // ChapterIndex stays 2.
            var page = provider.GetPrevPage(CurrentBookInfo.bookinfo.Chapters[1].CharacterIndex + 40, 2);
            Assert.Equal("第3章。" + new string('雪', 34), TxtBookTests.PageText(page));
            Assert.Equal(2, ((PageInfo)page.Tag).ChapterIndex);
        }

        [Fact]
        public void TxtBooksInGb2312AndUtf8OpenFromTheShelfWithTheirChaptersAndTheirPlaceAndOneOver10MbIsRefused()
        {
            var phone = Device.New();
            // The GB2312 book gets a final 完 that the 100% jump must show, the UTF-8 one a byte
            // order mark, and 大书 is 10 × 1024 × 1024 + 1 = 10485761 bytes, one over the limit.
            Storage.Write("山中.txt", new GB2312.GB2312Encoding().GetBytes(TxtBookTests.Book(3) + "完"));
            Storage.Write("水边.txt", Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(TxtBookTests.Book(2))).ToArray());
            Storage.Write("大书.txt", new byte[10 * 1024 * 1024 + 1]);
            phone.Launch();
            phone.Do("back");
            string screen = phone.Do("tap homeTileBookshelf");
            Assert.Contains("  4: 山中\n  5: 水边\n  6: 大书", screen);

            Assert.Contains("第1章 山中来信\n         溪水绕过石桥", phone.Do("tap itemsControl 4"));
            Assert.Contains("  0: 第1章 山中来信\n  1: 第2章 山中来信\n  2: 第3章 山中来信", phone.Do("appbar 目录"));
            phone.Do("back");
            // A page turn, then leaving and reopening, must give the identical screen, so the txt
            // book's place is kept.
            string page = phone.Do("tap bookViewer 400 100");
            phone.Do("back");
            Assert.Equal(page, phone.Do("tap itemsControl 4"));
            phone.Do("appbar 跳转");
            phone.Do("type txtValue 100");
            Assert.Contains("         完\n  100%", phone.Do("tap imgJump"));
            phone.Do("back");

            Assert.Contains("第1章 山中来信\n         溪水绕过石桥", phone.Do("tap itemsControl 5"));
            Assert.Contains("  1: 第2章 山中来信", phone.Do("appbar 目录"));
            phone.Do("back");
            phone.Do("back");
            // The oversized book is refused with a message, and the application stays on MainPage.
            screen = phone.Do("tap itemsControl 6");
            Assert.Contains("> message box: 文件过大，打开失败。", screen);
            Assert.Contains("== /MainPage.xaml", screen);
        }

        [Fact]
        public void ChapterListShowsTheTitlesAndATapOpensThatChapter()
        {
            var phone = InBook(out _);
            string screen = phone.Do("appbar 目录");
            // Chapter list entries are 0-based: entry 5 is chapter 6, whose start in eight
            // chapters is 5/8 = 62.50%.
            Assert.Contains("  0: 第1章 初见\n", screen);
            Assert.Contains("  5: 第6章 重逢\n", screen);
            screen = phone.Do("tap chaptersListBox 5");
            Assert.StartsWith("== /View/BookReader.xaml", screen);
            Assert.Contains("这是《金陵十三钗》的第6章", screen);
            Assert.Contains("  62.50%", screen);
        }

        [Fact]
        public void BookmarksAreAddedOnAPageListedRelabelledDeletedAndJumpedTo()
        {
            var phone = InBook(out _);
            Assert.Contains("> toast: 提示：添加书签成功!", phone.Do("tap AddMark"));
            Assert.Contains("> toast: 提示：已存在该书签!", phone.Do("tap AddMark"));
            // With marks on the first two pages, the list on pivot 1 shows the second page's mark
            // first, each labelled by its page's opening text.
            phone.Do("tap bookViewer 400 100");
            phone.Do("tap AddMark");
            phone.Do("tap bookViewer 100 100");
            phone.Do("appbar 目录");
            string screen = phone.Do("tap pivot 1");
            Assert.Contains("  0: 一盏盏亮起来。 | ", screen);
            Assert.Contains("  1: 她把旧书整理好放回木箱，窗 | ", screen);

            // Part 1 of an entry edits its label: a label of only spaces keeps okButton disabled,
            // and a real label replaces the text; part 2 asks before deleting.
            phone.Do("tap bookmarksListBox 0 1");
            phone.Do("type labelTextBox   ");
            Assert.StartsWith("?? okButton is disabled", phone.Do("tap okButton"));
            phone.Do("type labelTextBox 灯下");
            Assert.Contains("  0: 灯下 | ", phone.Do("tap okButton"));
            Assert.Contains("> message box: 删除书签? 她把旧书整理好放回木箱，窗", phone.Do("tap bookmarksListBox 1 2"));
            Assert.DoesNotContain("  1: ", phone.Do("screen"));

            // Part 0 jumps to the marked page, and the label outlives reopening the book.
            screen = phone.Do("tap bookmarksListBox 0 0");
            Assert.Contains("  19.09%", screen);
            phone.Do("back");
            phone.Do("tap itemsControl 1");
            phone.Do("appbar 目录");
            Assert.Contains("[bookmarksListBox] list:\n  0: 灯下 | ", phone.Do("tap pivot 1") + "\n");
        }

        [Fact]
        public void FontSizeRepaginatesBrightnessIsKeptAndTheJumpPopupChecksItsInput()
        {
            var phone = InBook(out string screen);
            // One btnAdd step gives size 26, and this line then wraps one character earlier,
            // losing its final 人.
            Assert.Contains("\n  外的风带着一点潮湿的味道。院里的人\n", screen);
            phone.Do("appbar 字体");
            screen = phone.Do("tap btnAdd");
            Assert.Contains("    26\n", screen);
            Assert.Contains("\n  外的风带着一点潮湿的味道。院里的\n", screen);
            phone.Do("back");
            phone.Do("appbar 亮度");
            Assert.Contains("[BrightRegulatePage] 95", phone.Do("tap btnSub"));
            phone.Do("back");

            phone.Do("appbar 跳转");
            phone.Do("type txtValue 50");
            // 50 goes to 50.00%, 150 is held at 100%, and the non-number 半 leads to 0.00%.
            Assert.Contains("  50.00%", phone.Do("tap imgJump"));
            phone.Do("appbar 跳转");
            phone.Do("type txtValue 150");
            Assert.Contains("  100%", phone.Do("tap imgJump"));
            phone.Do("appbar 跳转");
            phone.Do("type txtValue 半");
            Assert.Contains("  0.00%", phone.Do("tap imgJump"));

            phone.Do("back");
            phone.Do("quit");
            // SavedSettings rereads what quit stored, with font size and brightness kept as
            // doubles.
            var settings = Device.SavedSettings();
            Assert.Equal(26.0, settings["FontSize"]);
            Assert.Equal(95.0, settings["Brightness"]);
        }

        [Fact]
        public void JumpToTheStartOfTheLastChapterOpensThatChapter()
        {
            var phone = InBook(out _);
            phone.Do("appbar 跳转");
            // 87.5% is 7/8 of eight chapters, exactly the start of chapter 8.
            phone.Do("type txtValue 87.5");
            string screen = phone.Do("tap imgJump");
            Assert.Contains("\n         城南的钟声在黄昏里响了三下\n", screen);
            Assert.Contains("这是《金陵十三钗》的第8章", screen);
        }

        [Fact]
        public void ATapOnTheBrightnessSliderSetsTheValueUnderTheFinger()
        {
            var phone = InBook(out _);
            phone.Do("appbar 亮度");
            Assert.Contains("[BrightRegulatePage] 55", phone.Do("tap ModelSlider 140 10"));
        }

        [Fact]
        public void ASlowDragOfTheFontSizeSliderChangesTheSize()
        {
            var phone = InBook(out _);
            phone.Do("appbar 字体");
            // A stepped drag must still raise the size to 26, as one btnAdd tap does.
            Assert.Contains("    26\n", phone.Do("drag ModelSlider 3 3 3"));
        }

        [Fact]
        public void ReaderThemeSwitchesBetweenHorizontalPagesAndVerticalScrolling()
        {
            var phone = InBook(out _);
            phone.Do("appbar 主题");
            // Theme entry 1 scrolls vertically: pages become list entries, flicks up and down move
            // between them, and the position survives reopening.
            Assert.Contains("[image2] image /Images/PageSlide.png", phone.Do("tap AllTheme 1"));
            string screen = phone.Do("back");
            Assert.Contains("  list:\n    0: 她把旧书整理好放回木箱，窗 | ", screen);
            Assert.Contains("    1: 一盏盏亮起来。 | ", phone.Do("flick up"));
            Assert.Contains("    0: 她把旧书", phone.Do("flick down"));
            phone.Do("flick up");
            phone.Do("back");
            Assert.Contains("    1: 一盏盏亮起来。 | ", phone.Do("tap itemsControl 1"));

            phone.Do("appbar 主题");
            // Theme entry 3 brings pages back: the list is gone, brightness is disabled, and a
            // right-half tap reaches 37.50%.
            phone.Do("tap AllTheme 3");
            screen = phone.Do("back");
            Assert.DoesNotContain("list:", screen);
            Assert.Contains("[亮度 (disabled)]", screen);
            Assert.Contains("  37.50%", phone.Do("tap bookViewer 400 100"));
        }

        [Fact]
        public void EyeRestIntervalIsChosenTheReaderRemindsAfterItAndDefaultsAreRestored()
        {
            var phone = InBook(out _);
            phone.Do("appbar 设置");
            phone.Do("tap test");
            // Interval entry 0 is 15 minutes, or 900 seconds, so there is no reminder at 890 and a
            // toast by 910.
            Assert.Contains("[test] 长时间阅读提醒：15分钟", phone.Do("tap listBoxBookProtecteEye 0"));
            phone.Do("back");
            Assert.DoesNotContain("注意保护眼睛", phone.Do("wait 890"));
            Assert.Contains("> toast: 提示：注意保护眼睛。", phone.Do("wait 20"));

            phone.Do("appbar 字体");
            phone.Do("tap btnAdd");
            phone.Do("back");
            phone.Do("appbar 设置");
            // btnDefault restores the 45 minute reminder, saved as 45, and the default font, so
            // the line ends with 人 again.
            Assert.Contains("[test] 长时间阅读提醒：45分钟", phone.Do("tap btnDefault"));
            Assert.Contains("\n  外的风带着一点潮湿的味道。院里的人\n", phone.Do("back"));
            Assert.Equal(45, Device.SavedSettings()["ProtecteEyeTime"]);
        }

        [Fact]
        public void ThemeIsEditedSavedAsANewOneAppliedToTheReaderAndDeleted()
        {
            var phone = InBook(out _);
            phone.Do("appbar 设置");
            phone.Do("tap btnTheme");
            // System theme 0 cannot be changed in place, so saving the edited background,
            // transition and colour offers a copy under a new name.
            Assert.Contains("[textBlockThemeName] 主题      柔和护眼", phone.Do("tap listBox1 0"));
            string photo = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2, 0xFF, 0xD9 });
            phone.Do("tap txtShow");
            phone.Do("photo " + photo);
            phone.Do("tap textBlockTransition");
            phone.Do("tap listBoxTransition 1");
            phone.Do("tap textBlockColor");
            phone.Do("tap listBoxColor 2");
            Assert.Contains("> message box: 提示： 系统主题不能修改,是否保存为新主题？", phone.Do("appbar 保存"));
            Assert.Contains("> toast: 提示：已成功添加了新主题。", phone.Do("input 我的主题"));
            // The copy is entry 4, with its background image stored under its name; applying it
            // turns the reader to the vertical list.
            Assert.Contains("  4: 我的主题", phone.Do("wait 5"));
            Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists("/Images/Background/我的主题.jpg"));

            string screen = phone.Do("tap listBox1 4");
            Assert.Contains("[textBlockTransition] 上下滑动", screen);
            Assert.Contains("[textBlockColor] 护眼", screen);
            phone.Do("appbar 应用");
            phone.Do("wait 5");
            phone.Do("back");
            Assert.Contains("  list:\n    0: 她把旧书", phone.Do("back"));

            phone.Do("appbar 设置");
            phone.Do("tap btnTheme");
            phone.Do("tap listBox1 4");
            // Deleting it removes the entry and the image, and the reader returns to pages.
            Assert.Contains("> toast: 提示：删除成功。", phone.Do("appbar 删除"));
            Assert.DoesNotContain("我的主题", phone.Do("wait 5"));
            Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("/Images/Background/我的主题.jpg"));
            phone.Do("back");
            Assert.DoesNotContain("list:", phone.Do("back"));
        }
    }
}
