/*
 * A Windows Phone page for editing the one theme named by the "Theme" query-string value. It shows
 * the theme's background, text color and page transition, and lets the user pick a photo, one of
 * nine preset colors and one of two transitions, then save, apply or delete. Edits stay in page
 * fields (img, newColor and the text of textBlockTransition) until a save or apply builds a fresh
 * Theme from them. A theme whose ThemeType is false is updated in place; otherwise the user is
 * asked for a name and the edits are stored as a new theme. SaveImage must run after newTheme has
 * its Name, because the background file path is built from that name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Galdalio.elleRia.BookView;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using System.Collections.Generic;
using Coding4Fun.Phone.Controls;

namespace Galdalio.elleRia.View
{
    public partial class ThemeItem : PhoneApplicationPage
    {
        ThemeService themeService = new ThemeService();
        string themeId;
        /// <summary>
        /// newThemeId and newTheme are rebuilt by each save or apply path; SaveImage fills in
        /// newTheme.Background, and only the insert paths copy newThemeId into newTheme.Guid.
        /// </summary>
        string newThemeId = null;
        Theme newTheme = null;
        Theme currentTheme = null;
        string newBackground = null;
        /// <summary>
        /// Holds the photo picked in task_Completed; a non-null value is how the apply and save
        /// paths detect that the background changed.
        /// </summary>
        BitmapImage img = null;
        /// <summary>
        /// The initial Blue is replaced by the current theme's foreground in BindUI, so it only
        /// matters before the page is bound.
        /// </summary>
        Color newColor = Colors.Blue;
        /// <summary>
        /// A new name containing any of these strings is rejected before anything is written,
        /// because the name is also used in the background file path.
        /// </summary>
        string[] ErrorString = { "?", "\"", "/", ".", ",", "*", "<", ">", "|" };
        /// <summary>
        /// Preset text colors shown in listBoxColor; BindUI matches ColorValue against the theme's
        /// foreground to show a name, and a foreground not in this list leaves textBlockColor's
        /// text unchanged.
        /// </summary>
        List<MyColor> myColors = new List<MyColor>()
        {
            new MyColor(){ColorName="统一",ColorBrush=new System.Windows.Media.SolidColorBrush(Color.FromArgb(0xFF,0x00,0x25,0x55)),ColorValue=Color.FromArgb(0xFF,0x00,0x25,0x55)},
            new MyColor(){ColorName="经典",ColorBrush=new SolidColorBrush(Color.FromArgb(0xFF,0x00,0x00,0x00)),ColorValue=Color.FromArgb(0xFF,0x00,0x00,0x00)},
            new MyColor(){ColorName="护眼",ColorBrush=new SolidColorBrush(Color.FromArgb(0xFF,0x0B,0x37,0x00)),ColorValue=Color.FromArgb(0xFF,0x0B,0x37,0x00)},
            new MyColor(){ColorName="华丽",ColorBrush=new SolidColorBrush(Color.FromArgb(0xFF,0x55,0x2C,0x00)),ColorValue=Color.FromArgb(0xFF,0x55,0x2C,0x00)},
            new MyColor(){ColorName="夜间",ColorBrush=new SolidColorBrush(Color.FromArgb(0xFF,0x66,0x63,0x58)),ColorValue=Color.FromArgb(0xFF,0x66,0x63,0x58)},
            new MyColor(){ColorName="浅桔",ColorBrush=new SolidColorBrush(Color.FromArgb(0xFF,0xC4,0xAE,0x83)),ColorValue=Color.FromArgb(0xFF,0xC4,0xAE,0x83)},
            new MyColor(){ColorName="淡灰",ColorBrush=new SolidColorBrush(Color.FromArgb(0xFF,0x8A,0x8A,0x8A)),ColorValue=Color.FromArgb(0xFF,0x8A,0x8A,0x8A)},
            new MyColor(){ColorName="米黄",ColorBrush=new SolidColorBrush(Color.FromArgb(0xFF,0xB4,0xAF,0x8C)),ColorValue=Color.FromArgb(0xFF,0xB4,0xAF,0x8C)},
            new MyColor(){ColorName="肉粉",ColorBrush=new SolidColorBrush(Color.FromArgb(0xFF,0xC8,0xAF,0xA0)),ColorValue=Color.FromArgb(0xFF,0xC8,0xAF,0xA0)}
        };
        /// <summary>
        /// The ToString text of these enum values is what textBlockTransition shows, and the save
        /// paths compare that text against "上下滑动" to pick the stored value.
        /// </summary>
        List<MyTransition> myTransition = new List<MyTransition>()
        {
            new MyTransition(){TransitionValue=TransitionWay.左右滑动},
            new MyTransition(){TransitionValue=TransitionWay.上下滑动},    
        };
        /// <summary>
        /// Stays true for the page's lifetime, so navigating back to this page (for example after
        /// the photo chooser) keeps unsaved edits instead of reloading them from the stored theme.
        /// </summary>
        bool uiBound = false;

        public ThemeItem()
        {
            this.InitializeComponent();
            listBoxColor.ItemsSource = myColors;
            listBoxTransition.ItemsSource = myTransition;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The QueryString indexer throws if the "Theme" key is absent, so callers must always
            // navigate here with it.
            themeId = NavigationContext.QueryString["Theme"];
            if (!uiBound)
            {
                BindUI();
            }

            base.OnNavigatedTo(e);
        }
        private void BindUI()
        {
            uiBound = true;
            currentTheme = themeService.SelectById(themeId);
            newColor = currentTheme.Foreground;
            string themeName = currentTheme.Name;
            // Long names are shortened for display only: a 10-character name shows its first 8
            // characters followed by "...".
            if (themeName.Length > 8)
            {
                themeName = themeName.Substring(0, 8) + "...";
            }
            textBlockThemeName.Text = "主题      " + themeName;
            textBlockTransition.Text = currentTheme.PageTransition.ToString();
            foreach (MyColor one in myColors)
            {
                // There is no break, so the last match wins; the preset values are all distinct,
                // so at most one matches.
                if (one.ColorValue == currentTheme.Foreground)
                {
                    textBlockColor.Text = one.ColorName;
                }
            }
            //背景
            ShowView.Source = GetBitmapImageByName(currentTheme.Background);
            SolidColorBrush foregroundBrush = new SolidColorBrush(currentTheme.Foreground);
            txtShow.Foreground = foregroundBrush;
            rcColor.Fill = foregroundBrush;
            txtShow.FontSize = currentTheme.FontSize;
        }


        //选择图片
        private void buttonBackground_Click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            PhotoChooserTask task = new PhotoChooserTask();
            task.Completed += new EventHandler<PhotoResult>(task_Completed);
            
            // The chooser is asked for a 480 by 800 pixel image, one page-sized background.
            task.PixelHeight = 800;
            task.PixelWidth = 480;
            task.Show();
        }
        void task_Completed(object sender, PhotoResult e)
        {
            if (e.Error == null)
            {
                Stream stream = e.ChosenPhoto;
                // A null stream leaves img and the preview as they were, so no background change
                // is recorded.
                if (stream != null)
                {
                    img = new BitmapImage();
                    img.SetSource(stream);
                    ShowView.Source = img;
                }

            }
            //在连接手机之后，选择照片会导致应用启动initializecomponent()，清除数据
            else
            {
                CommonHelper.Toast(CommonHelper.ToastTitle, "请断开手机与计算机的连接。");
            }
        }

        
        
        //保存
        private void appbarsave_Click(object sender, EventArgs e)
        {
            // ThemeType false is treated as a user theme and overwritten directly; any other value
            // goes to the save-as prompt.
            if (!this.currentTheme.ThemeType)
            {
                UpdateCustomTheme();
                CommonHelper.Toast(CommonHelper.ToastTitle, "已成功保存了本主题。");
            }
            else
            {
                //如果是系统主题，修改进行另存为操作

                if (MessageBox.Show("系统主题不能修改,是否保存为新主题？", CommonHelper.ToastTitle, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    InputPrompt prompt = new InputPrompt();
                    prompt.Message = "请输入自定义主题名称";
                    prompt.Completed += new EventHandler<PopUpEventArgs<string, PopUpResult>>(prompt_Completed);
                    prompt.Show();
                }
            }
        }
        void prompt_Completed(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            // Any result other than Ok discards the prompt without building or writing a theme.
            if (e.PopUpResult == PopUpResult.Ok)
            {
                newTheme = new Theme();
                newThemeId = Guid.NewGuid().ToString();
                newTheme.Name = e.Result.Trim();
                newTheme.IsCurrent = false;
                newTheme.ThemeType = false;
                // The transition is read back from the displayed text, so it reflects the latest
                // choice in selectTransition_Tap or the value BindUI loaded.
                if (textBlockTransition.Text == "上下滑动")
                {
                    newTheme.PageTransition = TransitionWay.上下滑动;
                }
                else
                {
                    newTheme.PageTransition = TransitionWay.左右滑动;
                }
                newTheme.Foreground = newColor;
                // New themes always get font size 25, while UpdateCustomTheme keeps the current
                // theme's size.
                newTheme.FontSize = 25;
                List<Theme> ThemeList = themeService.GetAllTheme();
                // The name was already trimmed, so a whitespace-only entry becomes "" and is
                // rejected here.
                if (newTheme.Name.Trim() == "")
                {
                    MessageBox.Show("主题名字不能为空。");
                }
                else
                {
                    // Example: the name "a.b" contains "." and is rejected with a message before
                    // SaveImage or any service call.
                    foreach (string str in ErrorString)
                    {
                        if (newTheme.Name.Trim().Contains(str))
                        {
                            MessageBox.Show("主题名字不能有特殊符号。");
                            return;
                        }
                    }

                    // Names are compared with exact string equality; on a match the user either
                    // overwrites that theme or cancels, and both branches return so Insert below
                    // is never reached.
                    foreach (Theme one in ThemeList)
                    {
                        if (one.Name == newTheme.Name)
                        {
                            if (MessageBox.Show("《" + one.Name + "》已存在，是否覆盖？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                // SaveImage runs first so newTheme.Background is set before the
                                // existing theme is replaced.
                                SaveImage();
                                themeService.UpdataByName(newTheme, newTheme.Name);

                                CommonHelper.Toast(CommonHelper.ToastTitle, "已成功更新并应用了主题。");
                                return;
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                    // No theme has this name: the image is saved, the fresh Guid is assigned and
                    // the theme is inserted, without making it current.
                    SaveImage();
                    newTheme.Guid = newThemeId;
                    themeService.Insert(newTheme);

                    // Navigation back happens in the toast callback, after the toast is done.
                    CommonHelper.Toast(CommonHelper.ToastTitle, "已成功添加了新主题。",
                                                                        (s, a) => { this.NavigationService.GoBack(); });
                }

            }
        }

        //删除
        private void appbardelete_Click(object sender, EventArgs e)
        {
            if (!this.currentTheme.ThemeType)
            {
                //执行删除自定义主题的操作
                if (MessageBox.Show("你确定要删除吗？", CommonHelper.ToastTitle, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Deletion goes by Guid, so other themes with the same name are untouched.
                    themeService.Delete(currentTheme.Guid);
                    // Deleting the current theme makes the built-in theme found by this name
                    // current, so a deleted theme is never left as current; another current theme
                    // stays.
                    if (currentTheme.IsCurrent)
                    {
                        themeService.SetCurrentTheme(themeService.SelectByName("柔和护眼"));
                    }

                    CommonHelper.Toast(CommonHelper.ToastTitle, "删除成功。",
                                                                        (s, a) => { this.NavigationService.GoBack(); });
                }
            }
            else
            {
                CommonHelper.Toast(CommonHelper.ToastTitle, "系统主题不能被删除。");
            }
        }

        //通过路径获得图片
        private BitmapImage GetBitmapImageByName(string name)
        {
            // Returns the image from isolated storage when a file exists under this name;
            // otherwise the name is used as a URI, so a theme's Background may be either a stored
            // file path or a resource path.
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (myIsolatedStorage.FileExists(name))
                {
                    // FileExists was checked just above, so OpenOrCreate opens the existing file
                    // here.
                    using (IsolatedStorageFileStream isFileStream = myIsolatedStorage.OpenFile(name, FileMode.OpenOrCreate))
                    {
                        BitmapImage image = new BitmapImage();
                        image.SetSource(isFileStream);
                        return image;
                    }
                }
                else
                    return new BitmapImage(new Uri(name, UriKind.RelativeOrAbsolute));
            }
        }
        //应用
        private void appbarapply_Click(object sender, EventArgs e)
        {
            #region
            // Any change of background, color or transition goes through ApplyCustomTheme, which
            // may save or prompt; font size is not compared, as this page never changes it.
            if ((img != null)
                || (newColor != currentTheme.Foreground)
                || (textBlockTransition.Text != currentTheme.PageTransition.ToString()))
            {
                ApplyCustomTheme();
            }
            else
            {
                   // Nothing was edited, so the stored theme is reloaded by id and made current as
                   // it is.
                   themeService.SetCurrentTheme(themeService.SelectById(themeId));
                   CommonHelper.Toast(CommonHelper.ToastTitle, "已成功应用了本主题。",
                                                                        (s, a) => { this.NavigationService.GoBack(); });
            }
            #endregion
        }



        //应用自定义主题
        private void ApplyCustomTheme()
        {
            // A user theme is first overwritten with the edits and then reloaded by id so the
            // stored version becomes current.
            if (!this.currentTheme.ThemeType)
            {
                UpdateCustomTheme();
                themeService.SetCurrentTheme(themeService.SelectById(themeId));

                CommonHelper.Toast(CommonHelper.ToastTitle, "已成功应用了本主题。",
                                                                        (s, a) => { this.NavigationService.GoBack(); });
            }
            else
            {
                if (MessageBox.Show("是否保存为新主题并应用？", CommonHelper.ToastTitle, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    InputPrompt prompt = new InputPrompt();
                    prompt.Message = "请输入自定义主题名称。";

                    // Same validation and overwrite-or-insert flow as prompt_Completed, with the
                    // added step of making the saved theme current; the toast lambdas use s1
                    // because s is already this handler's parameter.
                    prompt.Completed += (s, e) =>
                    {
                        if (e.PopUpResult == PopUpResult.Ok)
                        {
                            newTheme = new Theme();
                            newThemeId = Guid.NewGuid().ToString();
                            newTheme.Name = e.Result.Trim();
                            newTheme.IsCurrent = false;
                            newTheme.ThemeType = false;
                            if (textBlockTransition.Text == "上下滑动")
                            {
                                newTheme.PageTransition = TransitionWay.上下滑动;
                            }
                            else
                            {
                                newTheme.PageTransition = TransitionWay.左右滑动;
                            }
                            newTheme.Foreground = newColor;
                            newTheme.FontSize = 25;
                            List<Theme> ThemeList = themeService.GetAllTheme();
                            if (newTheme.Name.Trim() == "")
                            {
                                MessageBox.Show("主题名字不能为空。");
                            }
                            else
                            {
                                foreach (string str in ErrorString)
                                {
                                    if (newTheme.Name.Trim().Contains(str))
                                    {
                                        MessageBox.Show("主题名字不能有特殊符号。");
                                        return;
                                    }
                                }

                                foreach (Theme one in ThemeList)
                                {
                                    if (one.Name == newTheme.Name)
                                    {
                                        if (MessageBox.Show("《" + one.Name + "》已存在，是否覆盖？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                        {
                                            SaveImage();
                                            themeService.UpdataByName(newTheme, newTheme.Name);
                                            // After an overwrite the theme is looked up by name,
                                            // since newTheme has no Guid in this branch.
                                            themeService.SetCurrentTheme(themeService.SelectByName(newTheme.Name));
                                            CommonHelper.Toast(CommonHelper.ToastTitle, "已成功更新并应用了主题。",
                                                                                                (s1, a) => { this.NavigationService.GoBack(); });
                                            return;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                SaveImage();
                                // The Guid must be assigned before Insert, because the theme is
                                // found again by newThemeId just below.
                                newTheme.Guid = newThemeId;
                                themeService.Insert(newTheme);

                                themeService.SetCurrentTheme(themeService.SelectById(newThemeId));

                                CommonHelper.Toast(CommonHelper.ToastTitle, "已成功创建并应用了主题。",
                                                                        (s1, a) => { this.NavigationService.GoBack(); });
                            }

                        }
                    };
                    
                    prompt.Show();
                }
            }
        }


        //保存自定义主题
        private void SaveCustomTheme()
        {
        }
        //更新自定义主题
        private void UpdateCustomTheme()
        {
            // The replacement keeps the current name and font size, takes the edited color and
            // transition, and is written under the current theme's Guid.
            newTheme = new Theme();
            newTheme.Name = currentTheme.Name;
            newTheme.Foreground = newColor;
            if (textBlockTransition.Text == "上下滑动")
            {
                newTheme.PageTransition = TransitionWay.上下滑动;
            }
            else
            {
                newTheme.PageTransition = TransitionWay.左右滑动;
            }
            newTheme.FontSize = currentTheme.FontSize;
            SaveImage();
            themeService.Update(newTheme, currentTheme.Guid);
        }
        private void SaveImage()
        {
            try
            {
                if (img != null)
                {

                    // Example: a theme named "Night" gets "/Images/Background/Night.jpg", so
                    // saving again under the same name overwrites the same file.
                    newBackground = "/Images/Background/" + newTheme.Name + ".jpg";
                    newTheme.Background = newBackground;
                    IsolatedStorageHelper.SaveJpegImage(newBackground, img);
                    
                }
                else
                {
                    // With no new photo the theme keeps the current theme's background path,
                    // whether that is a stored file or a resource.
                    newTheme.Background = currentTheme.Background;
                }
            }
            catch (Exception)
            {
                // Any failure while saving falls back to the current background, so the theme
                // itself is still written by the caller.
                CommonHelper.Toast(CommonHelper.ToastTitle, "背景图片保存失败，主题名称请不要用特殊符号。");
                newTheme.Background = currentTheme.Background;
            }

        }
        //选择文字颜色
        private void selectColor_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The tapped Grid is the item template root in listBoxColor, whose DataContext is one
            // of the myColors entries.
            MyColor newMycolor = (sender as Grid).DataContext as MyColor;
            newColor = newMycolor.ColorValue;
            rcColor.Fill = new SolidColorBrush(newMycolor.ColorValue);
            textBlockColor.Text = newMycolor.ColorName;
            txtShow.Foreground = newMycolor.ColorBrush;
            // Shows the application bar again, which stpColor hid while the color list was open.
            this.ApplicationBar.IsVisible = true;
            this.viewColor.Visibility = Visibility.Collapsed;
        }
        //选择翻页方式
        private void selectTransition_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MyTransition newMyTransition = (sender as Grid).DataContext as MyTransition;
            // Only the displayed text changes here; the choice reaches a theme when a save or
            // apply path reads the text back.
            textBlockTransition.Text = newMyTransition.TransitionValue.ToString();
            this.ApplicationBar.IsVisible = true;
            this.viewTransition.Visibility = Visibility.Collapsed;
        }
        //退出选主题页面
        private void spTheme(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Leaves the page without calling any save or apply path.
            this.NavigationService.GoBack();
        }
        //显示字体颜色选择
        private void stpColor(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.viewColor.Visibility = Visibility.Visible;
            // The application bar is hidden while the list is open, and selectColor_Tap or the
            // back key shows it again.
            this.ApplicationBar.IsVisible = false;
        }
        //显示翻页方式的选择
        private void spTransition(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.viewTransition.Visibility = Visibility.Visible;
            this.ApplicationBar.IsVisible = false;
        }
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // While either picker overlay is open, Back closes it and cancels navigation;
            // otherwise Back leaves the page as usual.
            if (this.viewColor.Visibility == Visibility.Visible
                || this.viewTransition.Visibility == Visibility.Visible)
            {
                e.Cancel = true;
                viewColor.Visibility = Visibility.Collapsed;
                viewTransition.Visibility = Visibility.Collapsed;
                this.ApplicationBar.IsVisible = true;
            }
            base.OnBackKeyPress(e);

        }



    }
}
