using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BookServer;
using Galdalio.elleRia.BookView;
using Galdalio.elleRia.EBK3;
using Xunit;

namespace GaldalioelleRia.Tests
{
    public class LibraryTests
    {
        private static IEnumerable<Ebk3Chapter> Chapters(params int[] indexes) =>
            indexes.Select(i => new Ebk3Chapter { Index = i, Name = "第" + (i + 1) + "章", Text = "第" + (i + 1) + "章的正文。" + new string('雨', 400) + "\r\n" });

        [Fact]
        public void Ebk3BookOpensThroughPageProviderWithItsChaptersAndPages()
        {
            Storage.Fresh();
            Storage.Write("雨.ebk3", Ebk3Writer.Book("雨", "作者", "出版社", Chapters(0, 1, 2)));
            Assert.True(CommonHelper.ReadBook("雨.ebk3"));
            BookInfo info = CurrentBookInfo.bookinfo;
            info.TotalChapters = 3;

            var provider = new PageProvider(info, new Theme(), b => { }, b => { });

            Assert.Equal(new[] { "第1章", "第2章", "第3章" }, info.Chapters.Select(c => c.Title));
            Assert.Equal(new[] { 0, 409, 818 }, info.Chapters.Select(c => c.CharacterIndex));
            FrameworkElement page = provider.GetPage(0, 0);
            Assert.StartsWith("第1章的正文。雨雨", TxtBookTests.PageText(page));
            var pageInfo = (PageInfo)page.Tag;
            Assert.False(pageInfo.IsLastPage);
            Assert.Equal("0.00%", pageInfo.Progress);
        }

        [Fact]
        public void ChapterAppendedToAHeadOnlyFileIsReadBackInChapterOrder()
        {
            Storage.Fresh();
            Storage.Write("连载.ebk3", Ebk3Writer.Head("连载", "作者", ""));
            var ebk3 = new Ebk3Open();
            ebk3.EBK3AppendChap("连载.ebk3", Ebk3Writer.Chapter(2, "第三章", "三"));
            ebk3.EBK3AppendChap("连载.ebk3", Ebk3Writer.Chapter(0, "第一章", "一"));
            ebk3.EBK3AppendChap("连载.ebk3", Ebk3Writer.Chapter(0, "第一章", "一"));

            Assert.Equal(0, ebk3.EBK3Open("连载.ebk3"));
            Assert.Equal(new[] { 0, 2 }, ebk3.EBK3GetChapterList().Select(c => c.chapter_index1));
            Assert.Equal("三", ebk3.EBK3GetChapter(1));
            Assert.Equal(2, ebk3.EBK3GetChapterList()[1].chapter_content_decompress_length6);
            ebk3.EBK3Close();
            ebk3.EBK3Close();
            Assert.Equal("作者", new Ebk3Open().EBKBookInfo("连载.ebk3").author10);
        }

        [Fact]
        public void BookmarkIsSavedOnceAndFoundByItsPageStartAfterTheInfoIsReloaded()
        {
            Storage.Fresh();
            Storage.Write("记.txt", System.Text.Encoding.UTF8.GetBytes(TxtBookTests.Book(3)));
            CommonHelper.ReadBook("记.txt");
            var provider = new TxtPageProvider(CurrentBookInfo.bookinfo, new Theme());
            var page = (PageInfo)provider.GetPage(0, 0).Tag;
            var second = (PageInfo)provider.GetPage(page.EndIndex, page.EndChapterIndex).Tag;

            Assert.True(provider.SaveMark(second));
            Assert.False(provider.SaveMark(second));

            BookInfo reloaded = new BookInfoOpera().LoadInfo("记.txt");
            Assert.Equal(second.StartIndex, reloaded.Bookmarks.Single().CharacterOffset);
            Assert.Equal("第1章 山中来信", reloaded.Bookmarks.Single().ChapterTitle);
            var again = new TxtPageProvider(reloaded, new Theme());
            Assert.True(again.HasMark(second.StartIndex));
            Assert.False(again.HasMark(page.StartIndex));
        }

        [Fact]
        public void BookInfoFileIsWrittenAndReadBack()
        {
            Storage.Fresh();
            var opera = new BookInfoOpera();
            BookInfo info = opera.CreateInfo("《书》.ebk3", 1012717);
            info.CurrentCharacterOffset = 345;
            info.Chapters.Add(new ChapterInfo { Title = "第一章", CharacterIndex = 0 });
            opera.SaveSetting(info);

            BookInfo read = opera.LoadInfo("《书》");
            Assert.Equal(1012717, read.ID);
            Assert.Equal(345, read.CurrentCharacterOffset);
            Assert.Equal("第一章", read.Chapters.Single().Title);
            Assert.Null(opera.LoadInfo("无此书.ebk3").Chapters.FirstOrDefault());
        }

        [Fact]
        public void CategoryAndThemeChangesAreKeptAcrossAReloadOfTheSettings()
        {
            Storage.Fresh();
            var settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
            settings["BookType"] = new List<BookType> { new BookType { BookTypeID = 0, BookTypeName = "全部" }, new BookType { BookTypeID = 5, BookTypeName = "旧" } };
            settings["Theme"] = new List<Theme> { new Theme { Guid = "a", Name = "白天", IsCurrent = true, Foreground = System.Windows.Media.Colors.Black } };
            BookList.DataCollection = new System.Collections.ObjectModel.ObservableCollection<Book>();
            var types = new BookTypeService();
            types.Insert(new BookType { BookTypeName = "新" });
            types.UpdateTypeNameById(new BookType { BookTypeName = "改" }, 0);
            types.Delete(5);
            var themes = new ThemeService();
            themes.Insert(new Theme { Guid = "b", Name = "夜晚", PageTransition = TransitionWay.上下滑动, Foreground = System.Windows.Media.Color.FromArgb(255, 1, 2, 3) });
            themes.SetCurrentTheme(themes.SelectById("b"));

            Device.SavedSettings();
            Assert.Equal(new[] { "0 改", "6 新" }, new BookTypeService().GetAllBookType().Select(t => t.BookTypeID + " " + t.BookTypeName));
            Theme current = new ThemeService().GetCurrentTheme();
            Assert.Equal("夜晚", current.Name);
            Assert.Equal(TransitionWay.上下滑动, current.PageTransition);
            Assert.Equal(System.Windows.Media.Color.FromArgb(255, 1, 2, 3), current.Foreground);
        }
    }
}
