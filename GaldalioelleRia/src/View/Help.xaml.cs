/*
 * The help page, a pivot that marks help as seen by storing a "FristStart" entry in application
 * settings. On first use, the sixth swipe writes the flag and returns; pressing Back writes it
 * too. Once the flag exists, swiping is not counted.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Galdalio.elleRia.BookView;
using System.IO.IsolatedStorage;

namespace Galdalio.elleRia.View
{
    public partial class Help : PhoneApplicationPage
    {
        public Help()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Counts pivot changes for this page instance only; it restarts at 0 each time the page is
        /// created.
        /// </summary>
        private int swipeCount = 0;
        //滑动界面事件
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("FristStart"))
            {
                swipeCount++;
                // Compared with ==, so only the sixth change triggers; after the flag is saved,
                // the Contains check stops further counting.
                if (swipeCount==6)
                {
                    IsolatedStorageSettings.ApplicationSettings["FristStart"] = "FristStart";
                    IsolatedStorageSettings.ApplicationSettings.Save();
                    NavigationService.GoBack();
                }
                
            }
        }
        //点击返回键时记录已看过帮助
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Writes the flag only if absent, then lets the base handler carry out the normal back
            // navigation.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("FristStart"))
            {
                IsolatedStorageSettings.ApplicationSettings["FristStart"] = "FristStart";
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            base.OnBackKeyPress(e);
        }
    }
}
