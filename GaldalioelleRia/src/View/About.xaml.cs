/*
 * Shows the About page; tapping its hyperlink opens a fixed web address in the phone's browser
 * through a WebBrowserTask.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace Galdalio.elleRia.View
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
        }

        private void HyperlinkButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            WebBrowserTask task = new WebBrowserTask()
            {
                URL = "http://www.readerhome.example"
            };
            // Show hands the address to the system browser.
            task.Show();
        }
    }
}
