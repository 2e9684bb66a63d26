/*
 * Shows progress as the width of the fill element: Value reads and writes fillBar.Width directly,
 * so it is a width, not a fraction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Galdalio.elleRia.BookView;

namespace Galdalio.elleRia
{
    public partial class MyProgressBar : UserControl
    {
        public MyProgressBar()
        {
            InitializeComponent();
        }
        public double Value
        {
            get { return fillBar.Width; }
            set { fillBar.Width = value; }
        }
    }
}
