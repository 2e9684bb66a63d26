/*
 * A page for creating a named book category. The add button trims the entered name and rejects it
 * if it is empty or equals a name already stored in the "BookType" list in isolated storage.
 * Otherwise it hands the new BookType to BookTypeService.Insert and returns to the previous page.
 * The cancel button goes back without saving.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Galdalio.elleRia.BookView;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;

namespace Galdalio.elleRia.View
{
    public partial class AddBookTypePage : PhoneApplicationPage
    {
        public AddBookTypePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void appbarAddBookType_Click(object sender, EventArgs e)
        {
            BookType bookType = new BookType()
            {
                BookTypeName=textBoxBookTypeName.Text.Trim(),
            };
            BookTypeService bookTypeService = new BookTypeService();
            // The name was trimmed above, so whitespace-only input also counts as empty here.
            if (bookType.BookTypeName=="")
            {
                MessageBox.Show("名字不能为空。");
            }
            else
            {
                //重复判断
                foreach (BookType bt in IsolatedStorageSettings.ApplicationSettings["BookType"] as List<BookType>)
                {
                    // Exact, case-sensitive match against each stored name; the loop needs
                    // ApplicationSettings to already hold a List<BookType> under "BookType".
                    if (bt.BookTypeName == bookType.BookTypeName)
                    {
                        MessageBox.Show("名字已存在，请换其他名字。");
                        return;
                    }
                }
                // Navigates back only after the insert call returns, so the previous page sees the
                // new category when it reloads.
                bookTypeService.Insert(bookType);
                NavigationService.GoBack();
            } 
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void appbarcancel_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void textBoxBookTypeName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the border and uses an image as the background for the focused look; nothing
            // restores the old look on lost focus.
            textBoxBookTypeName.BorderBrush = null;
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = new BitmapImage(new Uri("/Images/textboxborder.png", UriKind.RelativeOrAbsolute));
            textBoxBookTypeName.Background = brush;
        }
    }
}
