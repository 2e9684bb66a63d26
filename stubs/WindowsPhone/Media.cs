// Stand-in of the Windows Phone 7 platform (Silverlight for Windows Phone): colours, brushes,
// fonts, transforms, images and storyboards. Nothing is drawn; a storyboard sets the end value
// of each animation when it begins and raises Completed through the dispatcher.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Controls;

namespace System.Windows.Media
{
    /// <summary>
    /// Keeps colours, brushes, fonts and transforms as plain values and bitmaps as raw bytes. Begin
    /// finds each DoubleAnimation's target through Storyboard.Target or, by TargetName, through the
    /// owner's FindName; it then follows the TargetProperty path by reflection and sets the value
    /// there.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public bool Equals(Color c) => A == c.A && R == c.R && G == c.G && B == c.B;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color Blue => Color.FromArgb(255, 0, 0, 255);
    }

    public class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1;
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
        public override bool Equals(object o) => o is FontFamily f && f.Source == Source;
        public override int GetHashCode() => (Source ?? "").GetHashCode();
        public static bool operator ==(FontFamily a, FontFamily b) => Equals(a, b);
        public static bool operator !=(FontFamily a, FontFamily b) => !Equals(a, b);
    }

    public class Transform : DependencyObject { }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class RotateTransform : Transform { }

    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        /// <summary>
        /// No picture is decoded, so PixelWidth and PixelHeight stay 0 after SetSource, whereas on
        /// the phone they give the decoded picture's size.
        /// </summary>
        public int PixelWidth { get; }
        public int PixelHeight { get; }

        /// <summary>Reads the picture's bytes; nothing is decoded.</summary>
        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Bytes = copy.ToArray();
        }

        internal byte[] Bytes;
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source) { Bytes = source.Bytes; }
    }

    public static class Extensions
    {
        /// <summary>Writes the picture's bytes as they were read.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            // targetWidth, targetHeight, orientation and quality are ignored: the bytes go out as
            // they were read, not re-encoded as a JPEG of that size as on the phone.
            if (bitmap.Bytes != null) targetStream.Write(bitmap.Bytes, 0, bitmap.Bytes.Length);
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        public event EventHandler Completed;
        internal void RaiseCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);

        public List<Timeline> Children { get; } = new List<Timeline>();

        /// <summary>The element whose names Storyboard.TargetName refers to.</summary>
        internal FrameworkElement NameScopeOwner;

        public static void SetTargetName(Timeline element, string name) => element.SetValue(TargetNameProperty, name);
        public static string GetTargetName(Timeline element) => (string)element.GetValue(TargetNameProperty);
        public static void SetTarget(Timeline timeline, DependencyObject target) => timeline.SetValue(TargetProperty, target);
        public static void SetTargetProperty(Timeline element, PropertyPath path) => element.SetValue(TargetPropertyProperty, path);
        public static PropertyPath GetTargetProperty(Timeline element) => (PropertyPath)element.GetValue(TargetPropertyProperty);

        /// <summary>Sets each animation's end value on its target now, and raises Completed through the dispatcher.</summary>
        public void Begin()
        {
            foreach (var child in Children)
            {
                if (!(child is DoubleAnimation animation)) continue;
                object target = child.GetValue(TargetProperty) ?? GetValue(TargetProperty);
                string name = GetTargetName(child) ?? GetTargetName(this);
                if (target == null && name != null) target = NameScopeOwner?.FindName(name);
                string path = (GetTargetProperty(child) ?? GetTargetProperty(this))?.Path;
                double? value = animation.To ?? animation.From;
                if (target != null && path != null && value != null) SetPath(target, path, value.Value);
            }
            Dispatcher.BeginInvoke(() => { RaiseCompleted(); });
        }

        /// <summary>
        /// Stop does nothing here, so values set by Begin remain; on the phone Stop returns
        /// animated properties to their base values.
        /// </summary>
        public void Stop() { }

        /// <summary>Follows a path such as "(UIElement.RenderTransform).(TranslateTransform.X)" or "Opacity".</summary>
        private static void SetPath(object target, string path, double value)
        {
            string[] parts = path.Split(new[] { ")." }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length && target != null; i++)
            {
                string part = parts[i].Trim('(', ')');
                string name = part.Substring(part.LastIndexOf('.') + 1);
                PropertyInfo p = target.GetType().GetProperty(name);
                if (p == null) return;
                if (i < parts.Length - 1) target = p.GetValue(target);
                else p.SetValue(target, value);
            }
        }
    }
}
