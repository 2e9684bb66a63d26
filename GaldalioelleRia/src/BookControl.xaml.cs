/*
 * Code-behind for a control that shows one book. Each property reads or writes an element declared
 * in the XAML, so the control keeps no copy of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia
{
    public partial class BookControl : UserControl
    {
        public BookControl()
        {
            // 初始化组件。
            InitializeComponent();
        }
        /// <summary>
        /// The name, cover, update and warning properties pass straight through to their elements.
        /// Reading one returns whatever that element currently shows.
        /// </summary>
        public string BookName
        {
            get { return this.textBlockBookName.Text; }
            set { this.textBlockBookName.Text = value; }
        }

        public ImageSource BookConver
        {
            get { return this.imgBookConver.Source; }
            set { this.imgBookConver.Source = value; }
        }

        public ImageSource BookUpdate
        {
            get { return this.imgUpdate.Source; }
            set { this.imgUpdate.Source = value; }
        }

        public ImageSource BookWarning
        {
            get { return this.imgWarning.Source; }
            set { this.imgWarning.Source = value; }
        }

        /// <summary>
        /// 进度条
        /// </summary>
        public double BookDownloadPercent
        {
            // This reads and writes the progress bar's Value. The bar's own Minimum and Maximum
            // decide how a percent is drawn, and nothing here checks the range.
            get { return this.progressBarDownloadPercent.Value; }
            set { this.progressBarDownloadPercent.Value = value; }
        }

    }
}
