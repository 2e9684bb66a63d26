// Stand-in of the Windows Phone 7 platform's touch input, of the Windows Phone Toolkit
// (GestureListener, ContextMenu) and of Coding4Fun's ToastPrompt and InputPrompt. The phone
// host raises the gestures and menu clicks, and completes the input prompt.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace System.Windows.Input
{
    /// <summary>A touch at a point of the screen.</summary>
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        internal Point Position;
        /// <summary>
        /// The relativeTo argument is ignored, so every element gets the same point, unlike the
        /// platform, which gives the position relative to the element passed.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) => Position;
    }
}

namespace Microsoft.Phone.Controls
{
    public class GestureEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public object OriginalSource { get; internal set; }
        internal Point Position;
        /// <summary>
        /// As in the other GetPosition, relativeTo is ignored here, whereas the toolkit converts
        /// the touch point into the coordinates of that element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) => Position;
    }

    /// <summary>A flick; Angle in degrees, 0 = to the right, 90 = down, 180 = to the left, 270 = up.</summary>
    public class FlickGestureEventArgs : GestureEventArgs
    {
        public double Angle { get; internal set; }
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }
    }

    public class DragCompletedGestureEventArgs : GestureEventArgs { }

    /// <summary>The gestures of the element it is attached to; the host raises them.</summary>
    public class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> GestureBegin;
        public event EventHandler<GestureEventArgs> GestureCompleted;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> Hold;
        public event EventHandler<FlickGestureEventArgs> Flick;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;

        internal UIElement Element;

        internal void RaiseTap(Point p)
        {
            GestureBegin?.Invoke(Element, new GestureEventArgs { Position = p, OriginalSource = Element });
            Tap?.Invoke(Element, new GestureEventArgs { Position = p, OriginalSource = Element });
            GestureCompleted?.Invoke(Element, new GestureEventArgs { Position = p, OriginalSource = Element });
        }

        internal void RaiseFlick(double angle, Point p)
        {
            GestureBegin?.Invoke(Element, new GestureEventArgs { Position = p, OriginalSource = Element });
            Flick?.Invoke(Element, new FlickGestureEventArgs { Angle = angle, Position = p, OriginalSource = Element });
            GestureCompleted?.Invoke(Element, new GestureEventArgs { Position = p, OriginalSource = Element });
        }

        /// <summary>
        /// A drag here raises neither GestureBegin nor GestureCompleted, and there is no
        /// DragStarted event. The toolkit's listener raises all of them around the DragDelta
        /// events.
        /// </summary>
        internal void RaiseDrag(Point p, params double[] horizontal)
        {
            foreach (double h in horizontal)
                DragDelta?.Invoke(Element, new DragDeltaGestureEventArgs { HorizontalChange = h, Position = p, OriginalSource = Element });
            DragCompleted?.Invoke(Element, new DragCompletedGestureEventArgs { Position = p, OriginalSource = Element });
        }
    }

    public static class GestureService
    {
        private static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        public static void SetGestureListener(DependencyObject obj, GestureListener value)
        {
            value.Element = obj as UIElement;
            obj.SetValue(GestureListenerProperty, value);
        }

        internal static GestureListener Find(DependencyObject obj) => (GestureListener)obj.GetValue(GestureListenerProperty);
    }

    public class MenuItem : System.Windows.Controls.Primitives.ButtonBase
    {
        public object Header { get; set; }
    }

    /// <summary>A long-press menu; its items take the DataContext of the element it is attached to.</summary>
    public class ContextMenu : ItemsControl
    {
        /// <summary>
        /// This is a plain property in the stub, so setting it opens or closes nothing. In the
        /// toolkit, setting IsOpen shows or hides the menu.
        /// </summary>
        public bool IsOpen { get; set; }
    }

    public static class ContextMenuService
    {
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            // Any element that is not a FrameworkElement fails this cast with an
            // InvalidCastException, whereas the toolkit's service accepts any DependencyObject.
            var owner = (FrameworkElement)element;
            owner.AttachedMenu = value;
            value.Parent = owner;
        }

    }
}

namespace Coding4Fun.Phone.Controls
{
    public enum PopUpResult { Ok, Cancelled, NoResponse, UserDismissed }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs
    {
        public T Result { get; set; }
        public TPopUpResult PopUpResult { get; set; }
        public Exception Error { get; set; }
    }

    /// <summary>Shown on the screen until the host clock passes MillisecondsUntilHidden; then Completed.</summary>
    public class ToastPrompt : Control
    {
        internal static readonly List<ToastPrompt> Showing = new List<ToastPrompt>();
        public string Title { get; set; }
        public string Message { get; set; }
        public int MillisecondsUntilHidden { get; set; } = 4000;
        public event EventHandler<PopUpEventArgs<string, PopUpResult>> Completed;

        public void Show()
        {
            Showing.Add(this);
            PhoneScreen.Say("toast: " + Title + Message);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MillisecondsUntilHidden) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Showing.Remove(this);
                Completed?.Invoke(this, new PopUpEventArgs<string, PopUpResult> { PopUpResult = PopUpResult.NoResponse });
            };
            timer.Start();
        }
    }

    /// <summary>Asks for a line of text; the host types it, or cancels with the back key.</summary>
    public class InputPrompt : Control
    {
        internal static InputPrompt Open;
        public string Title { get; set; }
        public string Message { get; set; }
        public string Value { get; set; }
        public event EventHandler<PopUpEventArgs<string, PopUpResult>> Completed;

        public void Show()
        {
            Open = this;
            PhoneScreen.Say("input prompt: " + Title + Message);
        }

        internal void Complete(string text)
        {
            Open = null;
            Completed?.Invoke(this, new PopUpEventArgs<string, PopUpResult> { Result = text, PopUpResult = text == null ? PopUpResult.Cancelled : PopUpResult.Ok });
        }
    }
}
