// Stand-in of the Windows Phone 7 platform (Silverlight for Windows Phone): the element tree,
// its events, resources, templates and bindings. Elements keep their values; nothing is laid
// out or drawn, and the phone host reads the tree to print the screen.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>
    /// Mimics the platform's element tree. A UIElement keeps a parent link, its visual children and
    /// a Tap handler that RaiseTap bubbles up toward the root. A FrameworkElement adds an inherited
    /// DataContext, bindings that Binding.Evaluate walks and refreshes on PropertyChanged, a
    /// namescope that FindName searches upward, and Loaded, raised once each time the element
    /// enters the live tree. Adopt ties these together: it sets the parent, re-applies the child's
    /// bindings from the newly inherited DataContext, and queues Loaded on the dispatcher when the
    /// parent is loaded and the child is not. No layout is done, so sizes come only from values
    /// that were set.
    /// </summary>
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }
    public enum TextAlignment { Center, Left, Right, Justify }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Size a, Size b) => !(a == b);
        public override bool Equals(object o) => o is Size s && s == this;
        public override int GetHashCode() => Width.GetHashCode() ^ Height.GetHashCode();
        public override string ToString() => Width + "," + Height;
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct FontStyle { internal string Name; public override string ToString() => Name; }
    public static class FontStyles
    {
        public static FontStyle Normal => new FontStyle { Name = "Normal" };
    }

    public struct FontWeight
    {
        internal string Name;
        public override string ToString() => Name;
        public static bool operator ==(FontWeight a, FontWeight b) => a.Name == b.Name;
        public static bool operator !=(FontWeight a, FontWeight b) => a.Name != b.Name;
        public override bool Equals(object o) => o is FontWeight w && w == this;
        public override int GetHashCode() => (Name ?? "").GetHashCode();
    }
    public static class FontWeights
    {
        public static FontWeight Normal => new FontWeight { Name = "Normal" };
        public static FontWeight Bold => new FontWeight { Name = "Bold" };
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>Marks the property that a XAML element's children go to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }

        public event EventHandler<GestureEventArgs> Tap;

        /// <summary>The element that holds this one in the tree.</summary>
        public DependencyObject Parent { get; internal set; }

        internal virtual IEnumerable<UIElement> VisualChildren => Enumerable.Empty<UIElement>();

        internal bool HasTapHandler => Tap != null;

        /// <summary>Raises Tap here and bubbles it up the tree until a handler marks it handled.</summary>
        public void RaiseTap(GestureEventArgs e)
        {
            e.OriginalSource = e.OriginalSource ?? this;
            for (DependencyObject d = this; d != null && !e.Handled; d = (d as UIElement)?.Parent)
                (d as UIElement)?.Tap?.Invoke(d, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private bool hasDataContext;
        private readonly List<KeyValuePair<string, Binding>> bindings = new List<KeyValuePair<string, Binding>>();
        private ResourceDictionary resources;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;

        /// <summary>Names of the XAML this element was loaded from (its namescope).</summary>
        internal Dictionary<string, object> NameScope;

        /// <summary>The toolkit's long-press menu attached to this element.</summary>
        internal FrameworkElement AttachedMenu;

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        /// <summary>
        /// With no layout, ActualWidth and ActualHeight are the set Width and Height, or 0 when
        /// unset (NaN); on the phone they are the sizes that layout measured.
        /// </summary>
        public virtual double ActualWidth => double.IsNaN(Width) ? 0 : Width;
        public virtual double ActualHeight => double.IsNaN(Height) ? 0 : Height;

        public event RoutedEventHandler Loaded;

        internal bool IsLoaded;

        /// <summary>Own DataContext, or the one inherited from the parent.</summary>
        public object DataContext
        {
            get
            {
                if (hasDataContext) return dataContext;
                return (Parent as FrameworkElement)?.DataContext;
            }
            set
            {
                dataContext = value;
                hasDataContext = true;
                RefreshBindings();
            }
        }

        internal void SetBinding(string property, Binding binding)
        {
            bindings.RemoveAll(b => b.Key == property);
            bindings.Add(new KeyValuePair<string, Binding>(property, binding));
            ApplyBinding(property, binding);
        }

        /// <summary>Re-evaluates the bindings of this element and of its subtree.</summary>
        internal void RefreshBindings()
        {
            foreach (var b in bindings.ToArray()) ApplyBinding(b.Key, b.Value);
            foreach (var child in AttachedMenu == null ? VisualChildren : VisualChildren.Append(AttachedMenu))
                if (child is FrameworkElement fe && !fe.hasDataContext) fe.RefreshBindings();
        }

        private void ApplyBinding(string property, Binding binding)
        {
            object source = DataContext;
            if (source == null) return;
            Markup.XamlLoader.SetProperty(this, property, binding.Evaluate(source, OnSourceChanged));
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            Action refresh = () => { foreach (var b in bindings.ToArray()) ApplyBinding(b.Key, b.Value); };
            if (Dispatcher.CheckAccess()) refresh(); else Dispatcher.BeginInvoke(refresh);
        }

        public object FindName(string name)
        {
            for (DependencyObject d = this; d != null; d = (d as UIElement)?.Parent)
            {
                var scope = (d as FrameworkElement)?.NameScope;
                if (scope != null && scope.TryGetValue(name, out object found)) return found;
            }
            return null;
        }

        /// <summary>Raises Loaded on this subtree once it is in the live tree.</summary>
        internal void RaiseLoaded()
        {
            if (IsLoaded) return;
            IsLoaded = true;
            Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            foreach (var child in VisualChildren.ToArray())
                (child as FrameworkElement)?.RaiseLoaded();
        }

        /// <summary>Out of the live tree: Loaded is raised again when it comes back.</summary>
        internal void RaiseUnloaded()
        {
            IsLoaded = false;
            foreach (var child in VisualChildren) (child as FrameworkElement)?.RaiseUnloaded();
        }

        /// <summary>Hangs a child under this element: parent link, inherited bindings, Loaded.</summary>
        internal void Adopt(UIElement child)
        {
            if (child == null) return;
            child.Parent = this;
            if (child is FrameworkElement fe)
            {
                fe.RefreshBindings();
                if (IsLoaded && !fe.IsLoaded) Dispatcher.BeginInvoke(() => { if (IsLoaded) fe.RaiseLoaded(); });
            }
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public ResourceDictionary() { }
        public new object this[object key]
        {
            get { return TryGetValue(key, out object v) ? v : null; }
            set { base[key] = value; }
        }
    }

    /// <summary>A style of the phone theme; nothing is drawn, so it sets nothing.</summary>
    public class Style { }

    /// <summary>Keeps its XAML; each LoadContent builds a new element tree from it.</summary>
    public class DataTemplate
    {
        internal Func<object> Build;
        public DataTemplate() { }
        public object LoadContent() => Build?.Invoke();
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }

    public class Binding
    {
        public string Path { get; set; }

        /// <summary>Walks the path from the source, listening for changes on each object it passes.</summary>
        internal object Evaluate(object source, PropertyChangedEventHandler onChanged)
        {
            string path = Path;
            if (string.IsNullOrEmpty(path) || path == ".") return source;
            object value = source;
            foreach (string part in path.Split('.'))
            {
                if (value == null) return null;
                if (value is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged -= onChanged;
                    npc.PropertyChanged += onChanged;
                }
                PropertyInfo p = value.GetType().GetProperty(part);
                value = p?.GetValue(value);
            }
            return value;
        }
    }
}

namespace System.Windows
{
    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; }
    }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => (reference as UIElement)?.VisualChildren.Count() ?? 0;
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((UIElement)reference).VisualChildren.ElementAt(childIndex);
    }
}
