/*
 * A jump picker for a value from 0 to 100, shown with two decimals, set by plus and minus taps, by
 * typing into a text box, by a tap on the track or by a thumb drag. Each path ends in Check, which
 * clamps the value, stores it back into Value and redraws the fill bar, thumb and label.
 * ValueChanged reports changes made with the slider and buttons, while a tap on the image raises
 * ValueChangedAndClosed instead. Typed text takes effect only when the box loses focus or the
 * image is tapped, and text that does not parse becomes 0.
 */
namespace Galdalio.elleRia
{
    using Microsoft.Phone.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class JumpPopup : System.Windows.Controls.UserControl
    {
        // 事件

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public event EventHandler<ValueChangedEventArgs> ValueChangedAndClosed;

        #region 依赖项属性 ValueProperty

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(double),
                typeof(JumpPopup),
                new PropertyMetadata(OnValuePropertyChanged)
            );
        /// <summary>
        /// 属性
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as JumpPopup).txtValue.Text = args.NewValue.ToString();
        }

        #endregion

        public JumpPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clamps the local copy before assigning Value, so after Check the property lies within
        /// 0–100 even when the caller passed a value outside that range; at 100 the bar is 280
        /// units and the thumb moves 265.
        /// </summary>
        public void Check(double d)
        {
            btnAdd.Opacity = btnSub.Opacity = 1;
            if (d >= 100)
            {
                d = 100;
                btnAdd.Opacity = 0.5;
            }
            if (d <= 0)
            {
                d = 0;
                btnSub.Opacity = 0.5;
            }
            Value = d;
            fillBar.Width = Math.Round(d * 2.8, 2);
            // Replaces the plain ToString text written by the property callback, so 33.3333 shows
            // as 33.33.
            txtValue.Text = string.Format("{0:F2}", (d));
            HuaKuaiWeiZhi.X = Math.Round(d * 2.65, 2);
        }
        private void txtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            double number;
            if (!double.TryParse(txtValue.Text, out number))
            {
                number = 0;
            }
            Value = number;
            Check(Value);
        }

        private void txtValue_GotFocus(object sender, RoutedEventArgs e)
        {
            txtValue.SelectAll();
        }

        private void Image_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (string.IsNullOrEmpty(txtValue.Text))
            {
                Value = 0;
            }
            else
            {
                double number;
                if (!double.TryParse(txtValue.Text, out number))
                {
                    number = 0;
                }
                Value = number;
            }
            Check(Value);
            ValueChangedAndClosed(this, new ValueChangedEventArgs(Value));
        }

        private void btnSub_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // There is no lower guard here: at 0 this gives -1, which Check clamps back to 0
            // before the event reports it.
            Value -= 1;
            Check(Value);
            ValueChanged(this, new ValueChangedEventArgs(Value));
        }

        private void btnAdd_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (Value == 100)
            {
                return;
            }
            Value += 1;
            Check(Value);
            ValueChanged(this, new ValueChangedEventArgs(Value));
        }

        private void gestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            Value = (e.HorizontalChange / 2.650) + Value;
            if (Value > 100)
            {
                Value = 100;
            }
            if (Value < 0)
            {
                Value = 0;
            }
            Check(Value);
        }

        private void gestureListener_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            // The dragged value is reported as it is, fraction included; only the label shows it
            // at two decimals.
            Check(Value);
            ValueChanged(this, new ValueChangedEventArgs(Value));
        }

        private void gestureListener_Tap(object sender, GestureEventArgs e)
        {
            Point p = e.GetPosition(ModelSlider);
            // A tap at 140 units gives 140 / 2.8 = 50; nothing is rounded or clamped here, because
            // Check does the clamping.
            Value = p.X / 2.8;
            Check(Value);
            ValueChanged(this, new ValueChangedEventArgs(Value));
        }
    }
}
