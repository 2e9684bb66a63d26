/*
 * Builds a settings panel for a reading page and keeps the reader's choices of theme, text size
 * and brightness in a SetupBean stored in the application's isolated storage settings under the
 * key "set". The constructor loads that bean, or creates a default one, and derives the starting
 * brightness percentage and text size from it. GetSetup then creates the controls, wires the click
 * handlers and keeps in fields the controls the handlers later change, so it has to run before any
 * of its buttons can be clicked. Each handler updates its field, the on-screen label or preview
 * and the bean, then writes the bean back under the same key.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace Galdalio.elleRia.BookView
{
	/// <summary>
	/// Holds the settings controls and their state for one page; the page passed in is used only
	/// for its dispatcher when a theme is picked.
	/// </summary>
	public class Setting
	{
        /// <summary>
        /// Brightness shown to the user as a percentage, the inverse of setBean.screenbright: 100
        /// leaves the dimming overlay fully transparent and 0 makes it fully opaque black.
        /// </summary>
        private int brightindex = 0;//亮度索引
        private TextBlock brighttext;//亮度数字
        /// <summary>
        /// Black overlay drawn over the preview text; the brightness handlers set its opacity.
        /// </summary>
        private Canvas c_bright;//亮度
        private Canvas c_preview;//预览
        private List<Border> fontborders;//字体外围boder
        private Brush[] fontColors;//字体颜色
        /// <summary>
        /// Current text size in points; the plus button only raises it while it is below 40 and the
        /// minus button only lowers it while it is above 18, by 2 each time.
        /// </summary>
        public int fontSize;//字体大小
        private TextBlock fonttext;//字体大小数字
        private Grid panel;//放总体的面板
        /// <summary>
        /// Sample text in the preview; the font handlers change its size and themekeydown changes
        /// its colour.
        /// </summary>
        private TextBlock previewtext;//预览字数
        public SetupBean setBean;//用分享的，保存用户的字体大小和亮度信息
        /// <summary>
        /// Used only for its Dispatcher, to queue the colour change in themekeydown.
        /// </summary>
        private PhoneApplicationPage super;//实例化该类的页面

        private List<Border> themeborders;//图片主题的border
        private string[] themeimgs;//主题图片的数组
        /// <summary>
        /// Index of the highlighted theme tile; themekeydown clears the border at this index before
        /// moving the highlight, so it has to match the tile that is actually highlighted.
        /// </summary>
        private int themeindex = 0;//主题图片的索引
        /// <summary>
        /// Created in GetSetup and exposed so the font handlers can enable or disable them when the
        /// size reaches a limit.
        /// </summary>
        public Button FontMinusButton { get; set; }
        public Button FontPlusButton { get; set; }

        public Brush FontColor
        {
            get
            {
                // Text colour paired with the selected theme; themekeydown sets fontcolorindex
                // equal to the theme index, so colour i goes with image i.
                return fontColors[setBean.fontcolorindex];
            }
        }

        public string ImgUrl
        {
            // Looks up the theme image through fontcolorindex, which themekeydown keeps equal to
            // the theme index, so it yields the file name of the chosen theme.
            get { return themeimgs[setBean.fontcolorindex]; }
        }

        public Setting(PhoneApplicationPage super)
        {
            this.super = super;
            //从分享类里取
            IsolatedStorageSettings.ApplicationSettings.TryGetValue("set", out setBean);
            // On first run nothing is stored yet, so a default bean is created and stored at once
            // and its defaults become the values the rest of the class reads.
            if (setBean == null)
            {
                setBean = new SetupBean();
                IsolatedStorageSettings.ApplicationSettings["set"] = setBean;
            }
            // Converts the stored overlay opacity into the displayed percentage: a screenbright of
            // 0.25 gives 100 - 25 = 75%.
            brightindex = 100 - (int)(setBean.screenbright * 100);
            fontSize = setBean.fontsize;
            // Theme image files under /Images/, indexed by the same number as fontColors, the
            // theme buttons' TabIndex and setBean.themeindex.
            themeimgs = new string[] { "1.png", "2.png", "3.png", "4.png" };
            // Text colour for each theme in the same order as themeimgs; the second theme gets
            // white text and the others darker colours.
            fontColors = new Brush[]{new SolidColorBrush(Color.FromArgb(255,0,0,0)),
				new SolidColorBrush(Color.FromArgb(255,255,255,255)),
				new SolidColorBrush(Color.FromArgb(255,51,93,96)),
                new SolidColorBrush(Color.FromArgb(255,0,0,0)),};//默认黑色
        }

        /**
         * 亮度 +
         */

        private void brightaddclick(object sender, RoutedEventArgs e)
        {
            // Raises the percentage by 5 while it is below 100 and recomputes the stored opacity
            // from it, e.g. 70% becomes 75% and screenbright becomes (100 - 75) / 100 = 0.25.
            if (brightindex < 100)
            {
                brightindex += 5;
                brighttext.Text = brightindex + "%";
                setBean.screenbright = (100 - brightindex) / 100d;
                IsolatedStorageSettings.ApplicationSettings["set"] = setBean;
                // Applying the new opacity to the black overlay brightens or dims the preview
                // straight away.
                c_bright.Opacity = setBean.screenbright;
            }
        }

        /**
         * 亮度 -
         */

        private void brightsubclick(object sender, RoutedEventArgs e)
        {
            // Mirror of brightaddclick: lowers by 5 while above 0, so 75% becomes 70%,
            // screenbright becomes 0.3 and the overlay gets darker.
            if (brightindex > 0)
            {
                brightindex -= 5;
                brighttext.Text = brightindex + "%";
                setBean.screenbright = (100 - brightindex) / 100d;
                IsolatedStorageSettings.ApplicationSettings["set"] = setBean;
                c_bright.Opacity = setBean.screenbright;
            }
        }

        /**
         * 字体大小 +号
         */

        private void fontaddclick(object sender, RoutedEventArgs e)
        {
            // Grows the text by 2 while below 40, updating preview, label and bean together; e.g.
            // 38 becomes 40, after which the plus button is disabled and the minus button
            // re-enabled in case it was off at the lower limit.
            if (fontSize < 40)
            {
                fontSize += 2;
                previewtext.FontSize = fontSize;
                fonttext.Text = fontSize + "号字";
                setBean.fontsize = fontSize;
                setBean.fontindex = fontSize;
                IsolatedStorageSettings.ApplicationSettings["set"] = setBean;
                FontMinusButton.IsEnabled = true;
                if (fontSize >= 40)
                {
                    FontPlusButton.IsEnabled = false;
                }
            }
        }

        private void fontclick(object sender, RoutedEventArgs e)
        {
            Border b = fontborders[fontSize];
            b.BorderThickness = new Thickness(0, 0, 0, 0);
            b.Background = new SolidColorBrush(Colors.Transparent);

            Button srb = (Button)sender;
            fontSize = srb.TabIndex;

            b = fontborders[srb.TabIndex];
            b.BorderThickness = new Thickness(1, 1, 1, 1);
            b.Background = new SolidColorBrush(Colors.White);

            previewtext.FontSize = 18 + fontSize * 2;
            setBean.fontsize = 18 + fontSize * 2;
            setBean.fontindex = fontSize;

            IsolatedStorageSettings.ApplicationSettings["set"] = setBean;
        }

        /**
         * 字体大小 -号
         */

        private void fontsubclick(object sender, RoutedEventArgs e)
        {
            // Shrinks the text by 2 while above 18; reaching 18 disables the minus button, and the
            // plus button is turned back on since the size has just gone down.
            if (fontSize > 18)
            {
                fontSize -= 2;
                previewtext.FontSize = fontSize;
                fonttext.Text = fontSize + "号字";
                setBean.fontsize = fontSize;
                setBean.fontindex = fontSize;
                IsolatedStorageSettings.ApplicationSettings["set"] = setBean;
                FontPlusButton.IsEnabled = true;
                if (fontSize <= 18)
                {
                    FontMinusButton.IsEnabled = false;
                }
            }
        }

        public Grid GetSetup()
        {
            // Each call builds a new control tree and replaces the fields the handlers use, so the
            // handlers act on the controls from the latest call.
            panel = new Grid();
            panel.Width = 480;
            panel.Height = 700;
            panel.Margin = new Thickness(0, 0, 0, 0);
            // Children sit in single-cell Grids aligned to the top left, so their Margins act as
            // absolute positions: the settings area fills the top 400 pixels and the preview
            // starts below it.
            panel.VerticalAlignment = VerticalAlignment.Top;

            ////主题模式

            ScrollViewer sv1 = new ScrollViewer();
            sv1.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            sv1.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;//设置滚动条
            sv1.HorizontalAlignment = HorizontalAlignment.Left;
            sv1.VerticalAlignment = VerticalAlignment.Top;
            sv1.Margin = new Thickness(0, 0, 0, 0);
            sv1.Width = 480;
            sv1.Height = 400;
            Grid innergrid = new Grid();
            innergrid.Margin = new Thickness(0, 0, 0, 0);
            innergrid.Width = 480;
            innergrid.Height = 400;
            innergrid.HorizontalAlignment = HorizontalAlignment.Left;
            innergrid.VerticalAlignment = VerticalAlignment.Top;
            sv1.Content = innergrid;

            // Recreated on each call; themeborders gets one entry per non-null theme image in the
            // loop below, so its index matches the buttons' TabIndex while no entry of themeimgs
            // is null.
            themeborders = new List<Border>();
            fontborders = new List<Border>();

            TextBlock tbthemeinfo = new TextBlock();
            tbthemeinfo.Margin = new Thickness(0, 0, 0, 0);
            tbthemeinfo.Text = "主题模式";
            tbthemeinfo.FontSize = 30;
            tbthemeinfo.HorizontalAlignment = HorizontalAlignment.Left;
            tbthemeinfo.VerticalAlignment = VerticalAlignment.Top;
            innergrid.Children.Add(tbthemeinfo);

            ////主题图片切换

            ScrollViewer themesv = new ScrollViewer();
            // The outer settings area scrolls only vertically while this theme strip scrolls only
            // horizontally.
            themesv.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            themesv.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            themesv.HorizontalAlignment = HorizontalAlignment.Left;
            themesv.VerticalAlignment = VerticalAlignment.Top;
            themesv.Margin = new Thickness(0, 50, 0, 0);
            themesv.Height = 90;

            Grid themegrid = new Grid();
            themegrid.Height = 90;
            themegrid.Width = 480;
            themegrid.Margin = new Thickness(0, 0, 0, 0);

            for (int i = 0; i < themeimgs.Length; i++)
            {
                if (themeimgs[i] != null)
                {
                    Border border = new Border();
                    // Lays the 70-pixel tiles side by side: the third theme (i = 2) starts at 5 +
                    // 2 * 70 = 145.
                    border.Margin = new Thickness(5 + i * 70, 5, 0, 0);
                    border.BorderBrush = new SolidColorBrush(Colors.Black);
                    border.HorizontalAlignment = HorizontalAlignment.Left;
                    border.VerticalAlignment = VerticalAlignment.Top;
                    //判断当前主题
                    if (setBean.themeindex == i)
                    {
                        // Records the saved theme so the first themekeydown call knows which
                        // border to clear.
                        themeindex = i;
                        border.BorderThickness = new Thickness(1, 1, 1, 1);
                        border.Background = new SolidColorBrush(Colors.White);
                    }
                    //以下几行定义显示控件的宽和高
                    border.Width = 70;
                    border.Height = 70;
                    themeborders.Add(border);

                    //添加主题图片的按钮
                    Button button = new Button();
                    button.Height = 70;
                    button.Width = 70;
                    button.TabIndex = i;                                      //设置对应的按钮索引，以便点击时设置当前主题索引
                    button.BorderThickness = new Thickness(1, 1, 1, 1);
                    button.BorderBrush = new SolidColorBrush(Colors.Black);
                    button.HorizontalAlignment = HorizontalAlignment.Left;
                    button.VerticalAlignment = VerticalAlignment.Top;
                    ImageBrush img = new ImageBrush();
                    img.ImageSource = new BitmapImage(new Uri("/Images/" + themeimgs[i], System.UriKind.Relative));
                    button.Background = img;
                    // All theme buttons share one handler, which tells them apart by TabIndex.
                    button.Click += new RoutedEventHandler(this.themekeydown);
                    border.Child = button;

                    themegrid.Children.Add(border);
                }
            }
            themesv.Content = themegrid;
            innergrid.Children.Add(themesv);

            ////预览字体大小

            TextBlock tbfontsize = new TextBlock();
            tbfontsize.Margin = new Thickness(0, 140, 0, 0);
            tbfontsize.Text = "字体大小";
            tbfontsize.FontSize = 30;
            tbfontsize.HorizontalAlignment = HorizontalAlignment.Left;
            tbfontsize.VerticalAlignment = VerticalAlignment.Top;
            innergrid.Children.Add(tbfontsize);

            //字体大小 -

            FontMinusButton = new Button();
            FontMinusButton.Height = 70;
            FontMinusButton.Width = 70;
            FontMinusButton.VerticalContentAlignment = VerticalAlignment.Center;
            FontMinusButton.Margin = new Thickness(0, 190, 0, 0);
            FontMinusButton.BorderThickness = new Thickness(1, 1, 1, 1);
            FontMinusButton.BorderBrush = new SolidColorBrush(Colors.Black);
            FontMinusButton.HorizontalAlignment = HorizontalAlignment.Left;
            FontMinusButton.VerticalAlignment = VerticalAlignment.Top;
            FontMinusButton.Click += new RoutedEventHandler(this.fontsubclick);
            ImageBrush img2 = new ImageBrush();
            img2.ImageSource = new BitmapImage(new Uri("/Images/sub.png", System.UriKind.Relative));
            FontMinusButton.Background = img2;
            innergrid.Children.Add(FontMinusButton);

            //字体大小 +

            FontPlusButton = new Button();
            FontPlusButton.Height = 70;
            FontPlusButton.Width = 70;
            FontPlusButton.VerticalContentAlignment = VerticalAlignment.Center;
            FontPlusButton.Margin = new Thickness(80, 190, 0, 0);
            FontPlusButton.BorderThickness = new Thickness(1, 1, 1, 1);
            FontPlusButton.BorderBrush = new SolidColorBrush(Colors.Black);
            FontPlusButton.HorizontalAlignment = HorizontalAlignment.Left;
            FontPlusButton.VerticalAlignment = VerticalAlignment.Top;
            FontPlusButton.Click += new RoutedEventHandler(this.fontaddclick);
            ImageBrush img3 = new ImageBrush();
            img3.ImageSource = new BitmapImage(new Uri("/Images/add.png", System.UriKind.Relative));
            FontPlusButton.Background = img3;
            innergrid.Children.Add(FontPlusButton);

            // Disables the buttons whose next step would leave the 18 to 40 range for the saved
            // size, matching the state the handlers leave after a step.
            if (fontSize <= 18)
            {
                FontMinusButton.IsEnabled = false;
            }
            if (fontSize >= 40)
            {
                FontPlusButton.IsEnabled = false;
            }

            fonttext = new TextBlock();
            fonttext.Height = 70;
            fonttext.Width = 100;
            // The label is built from fontSize, so it starts in step with the size the plus and
            // minus handlers change.
            fonttext.Text = fontSize + "号字";
            fonttext.FontSize = 25;
            fonttext.Margin = new Thickness(150, 210, 0, 0);
            fonttext.TextAlignment = TextAlignment.Center;
            fonttext.HorizontalAlignment = HorizontalAlignment.Left;
            fonttext.VerticalAlignment = VerticalAlignment.Top;
            innergrid.Children.Add(fonttext);

            ////屏幕亮度设置

            TextBlock tbbright = new TextBlock();
            tbbright.Margin = new Thickness(0, 280, 0, 0);
            tbbright.Text = "屏幕亮度";
            tbbright.FontSize = 30;
            tbbright.HorizontalAlignment = HorizontalAlignment.Left;
            tbbright.VerticalAlignment = VerticalAlignment.Top;
            innergrid.Children.Add(tbbright);

            //亮度 - 

            Button brightMinusButton = new Button();
            brightMinusButton.Height = 70;
            brightMinusButton.Width = 70;
            brightMinusButton.VerticalContentAlignment = VerticalAlignment.Center;
            brightMinusButton.Margin = new Thickness(0, 330, 0, 0);
            brightMinusButton.BorderThickness = new Thickness(1, 1, 1, 1);
            brightMinusButton.BorderBrush = new SolidColorBrush(Colors.Black);
            brightMinusButton.HorizontalAlignment = HorizontalAlignment.Left;
            brightMinusButton.VerticalAlignment = VerticalAlignment.Top;
            brightMinusButton.Click += new RoutedEventHandler(this.brightsubclick);
            ImageBrush img4 = new ImageBrush();
            img4.ImageSource = new BitmapImage(new Uri("/Images/sub.png", System.UriKind.Relative));
            brightMinusButton.Background = img4;
            innergrid.Children.Add(brightMinusButton);


            //亮度 +

            Button brightPlusButton = new Button();
            brightPlusButton.Height = 70;
            brightPlusButton.Width = 70;
            brightPlusButton.VerticalContentAlignment = VerticalAlignment.Center;
            brightPlusButton.Margin = new Thickness(80, 330, 0, 0);
            brightPlusButton.BorderThickness = new Thickness(1, 1, 1, 1);
            brightPlusButton.BorderBrush = new SolidColorBrush(Colors.Black);
            brightPlusButton.HorizontalAlignment = HorizontalAlignment.Left;
            brightPlusButton.VerticalAlignment = VerticalAlignment.Top;
            brightPlusButton.Click += new RoutedEventHandler(this.brightaddclick);
            ImageBrush img5 = new ImageBrush();
            img5.ImageSource = new BitmapImage(new Uri("/Images/add.png", System.UriKind.Relative));
            brightPlusButton.Background = img5;
            innergrid.Children.Add(brightPlusButton);

            brighttext = new TextBlock();
            brighttext.Height = 70;
            brighttext.Width = 70;
            // Shows the percentage derived in the constructor, which the brightness handlers then
            // change by 5 each click.
            brighttext.Text = brightindex + "%";
            brighttext.FontSize = 25;
            brighttext.Margin = new Thickness(150, 350, 0, 0);
            brighttext.TextAlignment = TextAlignment.Center;
            brighttext.HorizontalAlignment = HorizontalAlignment.Left;
            brighttext.VerticalAlignment = VerticalAlignment.Top;
            innergrid.Children.Add(brighttext);

            panel.Children.Add(sv1);

            ////预览模式

            TextBlock tb = new TextBlock();
            // Margins of 400 and 450 pixels put the preview label and preview area below the
            // 400-pixel settings area.
            tb.Margin = new Thickness(10, 400, 0, 0);
            tb.Text = "预览";
            tb.FontSize = 30;
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            tb.VerticalAlignment = VerticalAlignment.Top;
            panel.Children.Add(tb);

            //预览字体大小效果

            ScrollViewer sv2 = new ScrollViewer();
            sv2.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            sv2.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            sv2.HorizontalAlignment = HorizontalAlignment.Left;
            sv2.VerticalAlignment = VerticalAlignment.Top;
            sv2.Margin = new Thickness(0, 450, 0, 0);
            sv2.Height = 180;

            // The preview shows the saved theme image behind sample text in the saved size and
            // colour.
            c_preview = new Canvas();
            c_preview.Margin = new Thickness(-12, -12, 0, 0);
            c_preview.HorizontalAlignment = HorizontalAlignment.Left;
            c_preview.VerticalAlignment = VerticalAlignment.Top;
            c_preview.Height = 480;
            c_preview.Width = 480;
            ImageBrush displaybg = new ImageBrush();
            // Uses the saved file name directly rather than looking it up in themeimgs;
            // themekeydown sets both the name and the index, which keeps them matching.
            displaybg.ImageSource = new BitmapImage(new Uri("/Images/" + setBean.themeimg, System.UriKind.Relative));
            c_preview.Background = displaybg;
            previewtext = new TextBlock();
            previewtext.Margin = new Thickness(15, 10, 15, 0);
            previewtext.Text = "你见，或者不见我 我就在那里 不悲 不喜 你念，或者不念我 情就在那里 不来 不去 \r\n你爱，或者不爱我 爱就在那里 不增 不减 你跟，或者不跟我 我的手就在你手里 \r\n不舍不弃 来我的怀里， 或者 \r\n让我住进你的心里 默然相爱　寂静欢喜";
            previewtext.FontSize = setBean.fontsize;
            previewtext.HorizontalAlignment = HorizontalAlignment.Left;
            previewtext.VerticalAlignment = VerticalAlignment.Top;
            previewtext.TextWrapping = TextWrapping.Wrap;
            previewtext.Height = 400;
            previewtext.Width = 450;
            previewtext.Foreground = fontColors[setBean.fontcolorindex];
            c_preview.Children.Add(previewtext);

            //预览亮度效果

            c_bright = new Canvas();
            // A black canvas whose opacity equals screenbright, darkening the preview as far as
            // the brightness setting implies; it is added after previewtext, so it is drawn on
            // top.
            c_bright.Margin = new Thickness(0, -12, 0, 0);
            c_bright.HorizontalAlignment = HorizontalAlignment.Left;
            c_bright.VerticalAlignment = VerticalAlignment.Top;
            c_bright.Height = 495;
            c_bright.Width = 480;
            c_bright.Background = new SolidColorBrush(Colors.Black);
            c_bright.Opacity = setBean.screenbright;
            c_preview.Children.Add(c_bright);

            sv2.Content = c_preview;

            panel.Children.Add(sv2);

            return panel;
        }

        /**
		 * 改变内容背景
		 */

        private void themekeydown(object sender, RoutedEventArgs e)
        {
            // Clears the highlight from the previous tile using the stored index, then highlights
            // the tile of the clicked button, found by its TabIndex.
            Border b = themeborders[themeindex];
            b.BorderThickness = new Thickness(0, 0, 0, 0);
            b.Background = new SolidColorBrush(Colors.Transparent);

            Button srb = (Button)sender;
            themeindex = srb.TabIndex;

            b = themeborders[srb.TabIndex];
            b.BorderThickness = new Thickness(1, 1, 1, 1);
            b.Background = new SolidColorBrush(Colors.White);

            ImageBrush displaybg = new ImageBrush();
            // Swaps the preview background to the chosen image at once, while the text colour
            // below is only queued.
            displaybg.ImageSource = new BitmapImage(new Uri("/Images/" + themeimgs[themeindex], System.UriKind.Relative));
            c_preview.Background = displaybg;
            // The colour change is queued on the page's dispatcher, so it runs after this handler
            // returns; the lambda reads the themeindex field at that time.
            super.Dispatcher.BeginInvoke(() => { previewtext.Foreground = fontColors[themeindex]; });

            // Image name, theme index and colour index are all set to the same theme, which
            // FontColor, ImgUrl and the next GetSetup read back.
            setBean.themeimg = themeimgs[themeindex];
            setBean.themeindex = themeindex;
            setBean.fontcolorindex = themeindex;

            IsolatedStorageSettings.ApplicationSettings["set"] = setBean;

        }
	}
}
