/*
 * A user control whose Loaded handler starts the Storyboard1 animation defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.Controls
{
    public partial class Sporting : UserControl
    {
        public Sporting()
        {
            InitializeComponent();
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Storyboard1.Begin();
        }

   
    }
}
