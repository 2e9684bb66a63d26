/*
 * Lists every theme from ThemeService on each arrival. Tapping an item's Grid opens the theme item
 * page for the theme stored in that Grid's Tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Net.NetworkInformation;
using Galdalio.elleRia.BookView;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace Galdalio.elleRia.View
{
    public partial class ThemePage : PhoneApplicationPage
    {
        ThemeService themeService = new ThemeService();
        public ThemePage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {            
            // A new list is assigned on every arrival, so the themes are read again on return from
            // the theme item page.
            listBox1.ItemsSource = new List<Theme>(themeService.GetAllTheme());
            base.OnNavigatedTo(e);
        }

        private void StackPanel_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The Tap handler is attached to a Grid; the direct cast throws if the sender is any
            // other type.
            Grid stackPanel = (Grid)sender;
            // The theme's Guid, bound to the Tag, is passed in the query string to the theme item
            // page.
            NavigationService.Navigate(new Uri("/View/ThemeItem.xaml?Theme=" + stackPanel.Tag, UriKind.RelativeOrAbsolute));
        }

    }
}
