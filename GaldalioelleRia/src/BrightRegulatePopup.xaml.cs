/*
 * A phone user control that lets the user set a value from 10 to 100 by tapping minus or plus
 * buttons in steps of 5, dragging, or tapping the track. Each input writes the Value dependency
 * property, then Check clamps it, dims a button at its limit and places the fill bar and thumb.
 * Taps and the end of a drag raise ValueChanged, while drag deltas only update the display. When
 * IsBlack is true, every input handler returns at once and Check dims both buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Galdalio.elleRia
{
    using System.Windows.Controls.Primitives;

    public partial class BrightRegulatePopup : UserControl
    {
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(double), typeof(BrightRegulatePopup), new PropertyMetadata(OnValuePropertyChanged));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }

            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Keeps the label in step with any write to Value, including writes from outside the
        /// control; Check then replaces the text with a rounded number.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var popup = obj as BrightRegulatePopup;
            popup.txtValue.Text = args.NewValue.ToString();
        }

        bool isBlack = false;

        public bool IsBlack
        {
            get { return isBlack; }
            set { isBlack = value; }
        }

        public BrightRegulatePopup()
        {
            InitializeComponent();
        }

        private void btnSub_Tap(object sender, System.Windows.Input.GestureEventArgs e)//调节亮度
        {
            if (IsBlack)
            {
                return;
            }

            // Values of 14 or less are raised to 15 first so the step lands on at least 10, e.g.
            // 12 becomes 15 and then 10, while 20 simply drops to 15.
            if (Value <= 14)
            {
                Value = 15;
            }
            Value -= 5;
            Check(Value);
            ValueChanged(this, new ValueChangedEventArgs(Value));
        }

        public void Check(double d)
        {
            btnSub.Opacity = 1;
            btnAdd.Opacity = 1;
            if (Value >= 100)
            {

                Value = 100;

                btnAdd.Opacity = 0.50;
            }

            if (Value <= 10)
            {

                Value = 10;
                btnSub.Opacity = 0.50;
            }

            if (IsBlack)
            {
                btnSub.Opacity = btnAdd.Opacity = 0.50;
            }
            // Maps the range 10 to 100 onto a 280-unit fill and a 265-unit thumb offset, e.g.
            // Value 28 gives width 56 and thumb X 53.
            fillBar.Width = Math.Round((Value-10) * 280 / 90);
            txtValue.Text = Math.Round(Value).ToString();
            HuaKuaiWeiZhi.X = Math.Round((Value - 10) * 265 / 90);
        }

        private void btnAdd_Tap(object sender, System.Windows.Input.GestureEventArgs e)//调节亮度
        {
            if (IsBlack)
            {
                return;
            }
            else
            {
                // Values of 96 or more are lowered to 95 so the step tops out at 100.
                if (Value >= 96)
                {
                    Value = 95;
                }
                Value += 5;
                Check(Value);
                ValueChanged(this, new ValueChangedEventArgs(Value));
            }
        }
   
        private void gestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (IsBlack)
            {
             return;
            }
            else
            {
                // 2.9444… equals 265/90, the same scale Check uses for the thumb, so the value
                // follows the finger, e.g. a 53-unit drag adds 18.
                Value = e.HorizontalChange / 2.9444444444444446 + Value;

                if (Value > 100)
                    Value = 100;
                if (Value < 10)
                    Value = 10;
                Check(Value);
            }
        }

        private void gestureListener_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            if (IsBlack)
            {
                return;
            }
            else
            {
                // Reports the value once per drag instead of on every delta.
                Check(Value);
                ValueChanged(this, new ValueChangedEventArgs(Value));

            }
        }

        //点击划块
        private void gestureListener_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (IsBlack)
            {
                return;
            }
            else
            {
                var point1 = e.GetPosition(ModelSlider);
                // Tap maps X by 280/90 from the track's minimum of 10, as Check lays out the fill,
                // e.g. X 140 gives 55.
                Value = point1.X / (280.0 / 90.0) + 10;

                if (Value > 100)
                    Value = 100;
                if (Value < 10)
                    Value = 10;
                Check(Value);
                ValueChanged(this, new ValueChangedEventArgs(Value));
            }
        }

    }
}
