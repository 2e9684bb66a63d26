/*
 * Renames the book category picked by the RenameId query parameter. The Rename button trims the
 * typed name and refuses an empty name, category id 0, or a name already used by any category in
 * the BookType list in isolated storage settings. Only after all three checks pass does
 * BookTypeService write the new name and the page go back. Cancel goes back without changes.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace Galdalio.elleRia.View
{
    using Galdalio.elleRia.BookView;
    public partial class TypeRenamePage: PhoneApplicationPage
    {
        // 构造函数
        public TypeRenamePage()
        {
            InitializeComponent();
        }

        private void appbarRename_Click(object sender, EventArgs e)
        { 
            // int.Parse throws if RenameId is missing or not a number.
            int RenameId=int.Parse(NavigationContext.QueryString["RenameId"]);
            BookType mBookType;
            mBookType = new BookType() { BookTypeName = this.textBoxBookTypeName.Text.Trim(), BookTypeID = RenameId };
            // The name is trimmed first, so a name of only spaces counts as empty and is refused.
            if (mBookType.BookTypeName == "" || mBookType.BookTypeName == null)
            {
                MessageBox.Show("名字不能为空。");
                return;
            }
            if (mBookType.BookTypeID == 0) {
                MessageBox.Show("此类型不能修改名字。");
                return;
	        }
            
            var bookTypes = (IsolatedStorageSettings.ApplicationSettings["BookType"] as List<BookType>);
            // 类型名称防止重复
            foreach (var bt in bookTypes)
            {
                if (bt.BookTypeName == mBookType.BookTypeName)
                {
                    MessageBox.Show("名字已存在，请换其他名字。");
                    return;
                }
            }
            BookTypeService bts = new BookTypeService();
            bts.UpdateTypeNameById(mBookType, RenameId);
            this.NavigationService.GoBack();
        }

        private void appbarcancel_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void textBoxBookTypeName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.textBoxBookTypeName.BorderBrush = null;
            ImageBrush ib = new ImageBrush();
            ib.ImageSource = new BitmapImage(new Uri("/Images/textboxborder.png",UriKind.Relative ));
            this.textBoxBookTypeName.Background = ib;
        }
    }
}
