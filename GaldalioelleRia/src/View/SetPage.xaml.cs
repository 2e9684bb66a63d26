/*
 * A settings page for the reading-reminder interval, with a reset to defaults and a link to the
 * theme page. The reminder choices are a fixed list bound to a list box on a canvas that a tap
 * reveals. Picking one saves its Time through SetService, updates the summary text and hides the
 * canvas again.
 */
namespace Galdalio.elleRia.View
{
    using Microsoft.Phone.Controls;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Galdalio.elleRia.BookView;

    public partial class SetPage : PhoneApplicationPage
    {
        /// <summary>
        /// Time is in minutes; 10000000 is the entry that gets its own label instead of a minute
        /// count, and the constructor tests that same number, so the two must stay equal.
        /// </summary>
        private List<ProtecteEye> ProtecteEyes = new List<ProtecteEye>
        {
            new ProtecteEye { Time = 15, Show = 15 + "分钟" },
            new ProtecteEye { Time = 30, Show = 30 + "分钟" },
            new ProtecteEye { Time = 45, Show = 45 + "分钟" },
            new ProtecteEye { Time = 10000000, Show = "不提醒" },
        };

        public SetPage()
        {
            this.InitializeComponent();
            listBoxBookProtecteEye.ItemsSource = ProtecteEyes;
            int time = SetService.GetProtecteEyeTime();
            test.Text = "长时间阅读提醒：" + (time == 10000000 ? "不提醒" : (time + "分钟"));
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // On OK, resets the interval to 45 minutes, brightness to 100 and font size to 25,
            // persists them through CurrentBookInfo.Save, and then makes the theme found by name
            // the current one.
            if (MessageBox.Show("是否恢复默认设置？", CommonHelper.ToastTitle, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                test.Text = "长时间阅读提醒：45分钟";
                elleRia.BookView.SetService.SaveProtecteEyeTime(45);
                elleRia.BookView.CurrentBookInfo.Brightness = 100;
                elleRia.BookView.CurrentBookInfo.FontSize = 25;
                elleRia.BookView.CurrentBookInfo.Save();
                ThemeService ts = new ThemeService();
                Theme theme = ts.SelectByName("柔和护眼");
                ts.SetCurrentTheme(theme);
            }
        }

        private void btnTheme_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/View/ThemePage.xaml", UriKind.Relative));
        }

        private void TextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The sender is expected to be a Grid whose DataContext is a ProtecteEye; anything
            // else gives null and fails on reminder.Time.
            ProtecteEye reminder = ((Grid)sender).DataContext as ProtecteEye;
            elleRia.BookView.SetService.SaveProtecteEyeTime(reminder.Time);
            test.Text = "长时间阅读提醒：" + reminder.Show;
            canvasProtecteEye.Visibility = Visibility.Collapsed;
        }

        private void btnProtecteEye_Click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            canvasProtecteEye.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// One reminder choice: Time is the value saved through SetService, and Show is the text
    /// displayed for it.
    /// </summary>
    public class ProtecteEye
    {
        public int Time { get; set; }
        public string Show { get; set; }
    }

    public class LockScreen
    {
        public int Time { get; set; }
        public string Show { get; set; }
    }
}
