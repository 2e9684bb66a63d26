/*
 * The help center menu page, with three tap handlers that each navigate by relative URI to another
 * page: feedback, about or help. It keeps no state, so every tap simply pushes the target page
 * onto the back stack.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Galdalio.elleRia.View
{
    /// <summary>
    /// 帮助中心
    /// </summary>
    public partial class HelpCenter : PhoneApplicationPage
    {
        public HelpCenter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 反馈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeedBack_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Opens the feedback form, which returns here through its own GoBack calls.
            this.NavigationService.Navigate(new Uri("/View/FeedBack.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 关于
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void About_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/View/About.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 帮助
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Help_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/View/Help.xaml", UriKind.Relative));
        }
    }
}
