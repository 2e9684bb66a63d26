/*
 * A font-size picker bounded to 18–50 points, driven by plus and minus taps, a tap on the slider
 * track and a drag of its thumb. Every path writes the dependency property Value and then calls
 * Check, which dims the button at a reached limit and redraws the fill bar, thumb offset and label
 * from the size. Taps raise ValueChanged at once. A drag only updates the display while it moves,
 * and raises ValueChanged once, with the rounded size, when it completes.
 */
namespace Galdalio.elleRia
{
    using Microsoft.Phone.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class FontSizePopup : System.Windows.Controls.UserControl
    {
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(double),                 //属性类型
                typeof(FontSizePopup),
                new PropertyMetadata(OnValuePropertyChanged) //属性改变时的回调函数
            );
        /// <summary>
        /// 属性
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Fires on every Value write, so the label first shows the raw number; Check then
        /// overwrites it with the rounded size.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as FontSizePopup).txtValue.Text = args.NewValue.ToString();
        }

        public FontSizePopup()
        {
            InitializeComponent();
        }

        private void btnSub_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (Value <= 18)
            {
                return;
            }
            Value -= 1;
            Check(Value);
            ValueChanged(this, new ValueChangedEventArgs(Value));
        }

        public void Check(double d)
        {
            // Both buttons are reset to full opacity first, so moving away from a limit undims the
            // button that was dimmed there.
            btnSub.Opacity = btnAdd.Opacity = 1;
            if (Value >= 50)
            {
                Value = 50;
                btnAdd.Opacity = 0.5;
            }
            if (Value <= 18)
            {
                Value = 18;
                btnSub.Opacity = 0.5;
            }
            // At the upper limit the bar spans (50 - 18) * 8.75 = 280 units and the thumb moves
            // (50 - 18) * 8.28125 = 265 units, so 8.75 units of bar stand for one point.
            fillBar.Width = Math.Round((d - 18) * 8.75);
            txtValue.Text = Math.Round(d).ToString();
            HuaKuaiWeiZhi.X = Math.Round((d - 18) * 8.28125);
        }

        private void btnAdd_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (Value >= 50)
            {
                return;
            }
            Value += 1;
            Check(Value);
            ValueChanged(this, new ValueChangedEventArgs(Value));
        }

        /// <summary>
        /// A 8.28125-unit drag changes the size by one point; the size is kept unrounded while
        /// the drag lasts, so small steps add up, and rounded to whole points when it ends.
        /// </summary>
        private void gestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            Value = (e.HorizontalChange / 8.28125) + Value;
            if (Value > 50)
            {
                Value = 50;
            }
            if (Value < 18)
            {
                Value = 18;
            }
            Check(Value);
        }

        private void gestureListener_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            Value = Math.Round(Value);
            Check(Value);
            ValueChanged(this, new ValueChangedEventArgs(Value));
        }

        private void gestureListener_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // A tap 140 units into the track gives round(140 / 8.75) + 18 = 34, which is then
            // clamped to 18–50 before the update.
            Point p = e.GetPosition(ModelSlider);
            Value = Math.Round((p.X / 8.75)) + 18;
            if (Value > 50)
            {
                Value = 50;
            }
            if (Value < 18)
            {
                Value = 18;
            }
            Check(Value);
            ValueChanged(this, new ValueChangedEventArgs(Value));
        }

    }
}
