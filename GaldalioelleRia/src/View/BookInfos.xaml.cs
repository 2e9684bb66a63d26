/*
 * Lists the current book's chapters and bookmarks. Choosing a chapter or a bookmark writes a new
 * reading position into the book object and navigates back. Bookmarks can also be renamed through
 * a popup dialog or deleted. The book comes from CurrentBookInfo.bookinfo, or is reloaded from its
 * file when it has no chapters. activePopup and saveLabel carry state between opening the bookmark
 * popup, the back key and the dialog's dismissal, while FindViewer and FindChildOfType search the
 * visual tree breadth-first for the list's scroll viewer and for text blocks to recolor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Galdalio.elleRia.BookView;
using Microsoft.Phone.Info;
using System.ComponentModel;
using System.Threading;
namespace Galdalio.elleRia.View
{
    public partial class BookInfos : PhoneApplicationPage
    {
        /// <summary>
        /// Non-null only while the bookmark popup is open; OnBackKeyPress then closes the popup
        /// instead of leaving the page.
        /// </summary>
        Popup activePopup;
        /// <summary>
        /// The label held before an edit starts, put back if the edit is cancelled.
        /// </summary>
        string saveLabel;
        BookInfo book = CurrentBookInfo.bookinfo;
        public BookInfos()
        {
            InitializeComponent();
            if (book.Chapters == null || book.Chapters.Count == 0)
            {
                BookInfoOpera opera = new BookInfoOpera();
                // Replaces only this page's reference: CurrentBookInfo.bookinfo still points at
                // the old object, so later changes on this page go to the loaded one.
                book = opera.LoadInfo(book.FileName);
            }
            for (int i = 0; i < book.Chapters.Count; i++)
            {
                // Marks the chapter whose list position equals CurrentChapterI.
                book.Chapters[i].IsCurrentChapter = book.CurrentChapterI == i;
            }
            chaptersListBox.ItemsSource = book.Chapters;
            // Bookmarks are shown newest first.
            bookmarksListBox.ItemsSource = book.Bookmarks.OrderByDescending(m => m.DateTime);
            // The thread only posts work back through Dispatcher.BeginInvoke, so the scroll runs
            // on the UI thread after the constructor has returned.
            new Thread(ScrollToCurrentChapter) { IsBackground = true }.Start();
        }
        void ScrollToCurrentChapter()
        {
            Dispatcher.BeginInvoke(() =>
            {
                ScrollViewer viewer = FindViewer<ScrollViewer>(chaptersListBox);
                if (viewer != null)
                {
                    // Skips scrolling when the saved position lies past the end of the chapter
                    // list; otherwise that position is passed directly as the vertical offset.
                    if (book.Chapters.Count > book.CurrentChapterI)
                    {
                        viewer.ScrollToVerticalOffset(book.CurrentChapterI);
                    }
                }

            });
        }
        /// <summary>
        /// Breadth-first search below root, visiting each node's children from last to first; root
        /// itself is not tested, and the first match is returned, or null if none is found.
        /// </summary>
        static T FindViewer<T>(DependencyObject root) where T : class
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();

            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();

                for (int i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    T typedChild = child as T;

                    if (typedChild != null)
                    {
                        return typedChild;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        protected override void OnBackKeyPress(CancelEventArgs args)
        {
            if (activePopup != null)
            {
                activePopup.IsOpen = false;
                activePopup = null;
                bookmarksListBox.IsEnabled = true;
                // Cancelling keeps the page open, so this back press only closes the popup.
                args.Cancel = true;
            }
            base.OnBackKeyPress(args);
        }

        void OnChaptersListBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            ChapterInfo chapter = chaptersListBox.SelectedItem as ChapterInfo;
            if (chapter != null)
            {
                // The chapter's character index, chapter index and list position are copied into
                // the book before going back.
                book.IsChapterAndPageInvalid = true;
                book.CurrentCharacterOffset = chapter.CharacterIndex;
                book.CurrentChapterIndex = chapter.ChapterIndex;
                book.CurrentChapterI = chapter.I;
                this.NavigationService.GoBack();
            }
        }

        void OnBookmarksListBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clears the selection at once, so no bookmark stays highlighted.
            bookmarksListBox.SelectedItem = null;

        }

        void OnEditButtonClick(object sender, System.Windows.Input.GestureEventArgs args)
        {
            Image image = sender as Image;
            Bookmark bookmark = image.Tag as Bookmark;

            // Save the current label in case the user cancels
            saveLabel = bookmark.Label;

            // Set the BookmarkDialog bookmark
            bookmarkDialog.Bookmark = bookmark;

            // Show the popup
            bookmarksListBox.IsEnabled = false;
            bookmarkDialogPopup.IsOpen = true;
            activePopup = bookmarkDialogPopup;
        }

        void OnBookmarkDialogDismissed(object sender, CancelEventArgs args)
        {
            BookmarkDialog dialog = sender as BookmarkDialog;
            // A cancelled edit restores the label saved in OnEditButtonClick.
            if (args.Cancel)
            {
                dialog.Bookmark.Label = saveLabel;
            }
            else
            {
                int index = book.Bookmarks.IndexOf(dialog.Bookmark);
                for (int i = 0; i < book.Bookmarks.Count; i++)
                {
                    // Any other bookmark with the same label rejects the edit: a message is
                    // toasted, the dialog's SetLabel is called and the popup closes without
                    // saving.
                    if (index != i && book.Bookmarks[i].Label == dialog.Bookmark.Label)
                    {
                        CommonHelper.Toast(CommonHelper.ToastTitle, "已有同名书签，请重新输入");
                        dialog.SetLabel();
                        bookmarkDialogPopup.IsOpen = false;
                        bookmarksListBox.IsEnabled = true;
                        activePopup = null;
                        return;
                    }
                }
                // Writes the edited bookmark back at its own position.
                book.Bookmarks[index] = dialog.Bookmark;
                CommonHelper.Toast(CommonHelper.ToastTitle, "书签保存成功");
            }

            bookmarkDialogPopup.IsOpen = false;
            bookmarksListBox.IsEnabled = true;
            activePopup = null;
        }

        void OnDeleteButtonClick(object sender, System.Windows.Input.GestureEventArgs args)
        {
            Image image = sender as Image;
            Bookmark bookmark = image.Tag as Bookmark;

            if (MessageBox.Show(bookmark.Label, "删除书签?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                book.Bookmarks.Remove(bookmark);
                // Reassigned so the list re-enumerates the sorted query after the removal.
                bookmarksListBox.ItemsSource = book.Bookmarks.OrderByDescending(m => m.DateTime);
                CommonHelper.Toast(CommonHelper.ToastTitle, "删除成功！");
            }
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        private void TextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            textBlock.Foreground = Application.Current.Resources["PhoneAccentBrush"] as Brush;
        }

        private void StackPanel_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            StackPanel stack = sender as StackPanel;
            Bookmark bookmark = stack.Tag as Bookmark;
            // Every text block in the tapped panel, including nested ones, is recolored with the
            // accent brush.
            List<TextBlock> blocks = FindChildOfType<TextBlock>(stack);
            foreach (TextBlock block in blocks)
            {
                block.Foreground = Application.Current.Resources["PhoneAccentBrush"] as Brush;
            }

            if (bookmark != null)
            {
                book.IsChapterAndPageInvalid = true;
                book.CurrentCharacterOffset = bookmark.CharacterOffset;
                book.CurrentChapterIndex = bookmark.ChapterIndex;
                // Finds the list position of the bookmark's chapter, stopping once the position
                // passes the target chapter index; for example, target 3 with ChapterIndex values
                // [0,2,3,5] matches at i=2. If nothing matches, CurrentChapterI keeps its old
                // value.
                for (int i = 0; i < book.Chapters.Count; i++)
                {
                    if (i > book.CurrentChapterIndex)
                        break;
                    if (book.CurrentChapterIndex == book.Chapters[i].ChapterIndex)
                    {
                        book.CurrentChapterI = i;
                        break;
                    }
                }
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Works like FindViewer but collects every match and keeps searching inside matched
        /// elements; root itself is not included.
        /// </summary>
        private static List<T> FindChildOfType<T>(DependencyObject root) where T : class
        {
            var list = new List<T>();
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                        list.Add(typedChild);
                    queue.Enqueue(child);
                }
            }
            return list;
        }
    }
}
