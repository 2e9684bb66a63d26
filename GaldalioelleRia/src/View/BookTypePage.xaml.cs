/*
 * Shows every book type from BookTypeService in the page's list box each time the page is
 * navigated to, and keeps the BookName query value.
 */
namespace Galdalio.elleRia.View
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Microsoft.Phone.Controls;
    using Galdalio.elleRia.BookView;

    public partial class BookTypePage : PhoneApplicationPage
    {
        // 构造函数
        public BookTypePage()
        {
            InitializeComponent();
        }

        string bookName;

        // 当导航到此页面时执行。
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The query string indexer throws if BookName was not passed in the navigation URI.
            bookName = this.NavigationContext.QueryString["BookName"];
            BookTypeService bts = new BookTypeService();
            List<BookType> list = bts.GetAllBookType();
            // A new list is fetched and bound on every visit, so coming back to the page reloads
            // the types.
            this.listBoxBookType.ItemsSource = list;
            base.OnNavigatedTo(e);
        }

        private void TextBlockType_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
        }
    }
}
