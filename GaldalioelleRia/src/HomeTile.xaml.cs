/*
 * Code-behind for a tile whose count text, content text, background brush and image each pass
 * straight to an element from the XAML. The tile keeps no state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia
{
    public partial class HomeTile : UserControl
    {
        public HomeTile()
        {
            // 初始化组件。
            InitializeComponent();
        }
        /// <summary>
        /// TileCount is a string, not a number, so the caller formats it. Setting it replaces
        /// textBlock1's text as is.
        /// </summary>
        public string TileCount
        {
            get { return this.textBlock1.Text; }
            set { this.textBlock1.Text = value; }
        }

        public string TileContent
        {
            get { return this.textBlock2.Text; }
            set { this.textBlock2.Text = value; }
        }

        public Brush TileBackground
        {
            get { return this.LayoutRoot.Background; }
            set { this.LayoutRoot.Background = value; }
        }

        public ImageSource TileImage
        {
            get { return this.image1.Source; }
            set { this.image1.Source = value; }
        }
    }
}
