// Stand-in of the Windows Phone 7 platform (Silverlight for Windows Phone): the controls that
// elleRia uses. They keep their values and raise their events; items controls build one
// templated element per item. TextBlock measures text with a plain width model.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>A list of children that hangs each one under its owner.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;
        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); owner.Adopt(item); }
        protected override void SetItem(int index, UIElement item) { base.SetItem(index, item); owner.Adopt(item); }
    }

    public class Control : FrameworkElement
    {
        public double FontSize { get; set; } = 20;
        public FontFamily FontFamily { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsTabStop { get; set; }
        public int TabIndex { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }

        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        internal static Control Focused;

        /// <summary>Moves the focus here: the control that had it raises LostFocus, this one GotFocus.</summary>
        public bool Focus()
        {
            if (Focused == this) return true;
            var old = Focused;
            Focused = this;
            old?.LostFocus?.Invoke(old, new RoutedEventArgs { OriginalSource = old });
            GotFocus?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            // Returns true whatever IsEnabled holds and whether or not the control is shown;
            // Silverlight's Focus returns false when the control cannot take focus, for example
            // when it is disabled.
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;
        public object Content
        {
            get { return content; }
            set { content = value; Adopt(value as UIElement); }
        }
        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (content is UIElement e) yield return e; }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement content;
        public UIElement Content
        {
            get { return content; }
            set { content = value; Adopt(value); }
        }
        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (content != null) yield return content; }
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> VisualChildren => Children;
    }

    /// <summary>
    /// RowDefinition and ColumnDefinition are empty in this stub, unlike Silverlight, where they
    /// carry Height and Width.
    /// </summary>
    public class RowDefinition { }
    public class ColumnDefinition { }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel { }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;
        public UIElement Child
        {
            get { return child; }
            set
            {
                if (child != null && child.Parent == this) child.Parent = null;
                child = value;
                Adopt(value);
            }
        }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (child != null) yield return child; }
        }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        private string text = "";
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }
        public double FontSize { get; set; } = 20;
        public FontFamily FontFamily { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public double LineHeight { get; set; }

        /// <summary>
        /// The width model that stands in for the phone's font rendering: a CJK character is one
        /// em wide, any other character half an em; a line is 1.33 em high.
        /// </summary>
        public override double ActualWidth
        {
            get
            {
                double widest = 0;
                foreach (string line in Text.Split('\n'))
                    widest = Math.Max(widest, line.TrimEnd('\r').Sum(c => c >= 0x2E80 ? 1.0 : 0.5) * FontSize);
                return widest;
            }
        }

        public override double ActualHeight => Text.Split('\n').Length * 1.33 * FontSize;
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string text = "";
        public string Text
        {
            get { return text; }
            set
            {
                if (text == (value ?? "")) return;
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public event TextChangedEventHandler TextChanged;
        /// <summary>
        /// SelectAll does nothing in this stub and leaves SelectionStart and SelectionLength as
        /// they were; Silverlight selects the whole text.
        /// </summary>
        public void SelectAll() { }
        /// <summary>
        /// Select records only the start and ignores length, so SelectionLength keeps its old
        /// value; Silverlight sets both.
        /// </summary>
        public void Select(int start, int length) { SelectionStart = start; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class ProgressBar : Control
    {
        /// <summary>
        /// Value is stored as given; Silverlight's ProgressBar clamps it between Minimum and
        /// Maximum, which this stub does not have.
        /// </summary>
        public double Value { get; set; }
        public bool IsIndeterminate { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        /// <summary>
        /// Only negative offsets are clamped in this stub; Silverlight also caps VerticalOffset at
        /// ScrollableHeight.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) => VerticalOffset = Math.Max(0, offset);
    }

    public class ItemCollection : ObservableCollection<object> { }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        private readonly StackPanel itemsHost = new StackPanel();

        public ItemsControl()
        {
            Items.CollectionChanged += (s, e) => { if (!Regenerating) Generate(); };
            Adopt(itemsHost);
        }

        /// <summary>
        /// Items can be changed here while ItemsSource is set, and the change stands until the
        /// source raises CollectionChanged or ItemsSource is set again; Silverlight throws
        /// InvalidOperationException on such a change.
        /// </summary>
        public ItemCollection Items { get; } = new ItemCollection();
        public DataTemplate ItemTemplate { get; set; }

        private bool Regenerating;

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged now) now.CollectionChanged += SourceChanged;
                SourceChanged(null, null);
            }
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Regenerating = true;
            Items.Clear();
            if (itemsSource != null) foreach (object o in itemsSource) Items.Add(o);
            Regenerating = false;
            Generate();
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged() { }

        /// <summary>One element per item: the item itself when it is an element, else the template with DataContext = item.</summary>
        private void Generate()
        {
            foreach (var old in itemsHost.Children) old.Parent = null;
            itemsHost.Children.Clear();
            foreach (object item in Items)
            {
                UIElement element = item as UIElement;
                if (element == null)
                {
                    element = ItemTemplate?.LoadContent() as UIElement ?? new TextBlock { Text = item?.ToString() };
                    ((FrameworkElement)element).DataContext = item;
                }
                itemsHost.Children.Add(element);
            }
        }

        /// <summary>The generated element of each item, in order.</summary>
        internal IList<UIElement> ItemElements => itemsHost.Children;

        internal virtual UIElement Host => itemsHost;

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { yield return Host; }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : ItemsControl
    {
        private readonly ScrollViewer scrollViewer = new ScrollViewer();
        private int selectedIndex = -1;

        public ListBox()
        {
            Adopt(scrollViewer);
            scrollViewer.Content = base.Host;
        }

        internal override UIElement Host => scrollViewer;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { OriginalSource = this });
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        internal override void OnItemsChanged()
        {
            if (selectedIndex >= Items.Count) SelectedIndex = -1;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        public void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
    }

    [ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        private UIElement child;
        private bool isOpen;
        public UIElement Child
        {
            get { return child; }
            set { child = value; Adopt(value); }
        }
        public double VerticalOffset { get; set; }
        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value) return;
                isOpen = value;
                if (value && child is FrameworkElement fe) fe.RaiseLoaded();
            }
        }
        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (child != null) yield return child; }
        }
    }
}

namespace System.Windows.Controls
{
    public class Button : ButtonBase { }
    public class HyperlinkButton : ButtonBase { }

    public class RadioButton : ButtonBase
    {
        public bool? IsChecked { get; set; }
    }
}
