/*
 * A relay page that opens a book and forwards to the reader. On a normal arrival it reads FileName
 * and an optional ChapterIndex from the query string, calls CommonHelper.ReadBook, then navigates
 * to BookReader with FromPage=Fixed. Arriving here by back navigation sends the user to the main
 * page instead, so this page is never shown on its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Windows.Controls.Primitives;
using Galdalio.elleRia.BookView;

namespace Galdalio.elleRia.View
{
    public partial class Fixed : PhoneApplicationPage
    {
        public Fixed()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Coming back here from the reader goes to the main page.
            if(e.NavigationMode==System.Windows.Navigation.NavigationMode.Back)
            {
                this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                return;
            }
                // FileName is required: if it is missing, the indexer throws and the message is
                // shown. ChapterIndex must be a decimal integer such as "3", or Convert.ToInt32
                // throws and the reader is not opened.
                try
                {
                    string fileName = this.NavigationContext.QueryString["FileName"];
                    if (this.NavigationContext.QueryString.ContainsKey("ChapterIndex"))
                    {
                        string ChapterIndex = this.NavigationContext.QueryString["ChapterIndex"];
                        CommonHelper.ReadBook(fileName, Convert.ToInt32(ChapterIndex));
                    }
                    else
                    {
                        CommonHelper.ReadBook(fileName);
                    }
                    this.NavigationService.Navigate(new Uri("/View/BookReader.xaml?FromPage=Fixed", UriKind.Relative));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
        }
    }
}
