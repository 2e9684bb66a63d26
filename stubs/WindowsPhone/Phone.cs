// Stand-in of the Windows Phone 7 platform: the application object, message boxes, pages and
// the navigation frame, the application bar, the application's lifetime service, Start tiles,
// launchers and choosers, and the system tray. The phone host (stubs/PhoneHost) drives it: it
// answers message boxes and choosers, presses the back key and prints what is on screen.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Resources;
using Microsoft.Phone.Controls;

namespace System.Windows
{
    /// <summary>
    /// Imitates the phone's application model for a host to drive. Application keeps the current
    /// instance, whose assembly serves XAML and resources. PhoneApplicationFrame turns Navigate and
    /// GoBack into dispatcher work that creates the page from its XAML's x:Class, keeps the back
    /// stack and raises the page's navigation events. The static MessageBox, PhoneScreen, ShellTile
    /// and chooser members record what would appear on screen instead of showing it. Message box
    /// answers and chooser results come from values the host sets, not from a user.
    /// </summary>
    public class Application
    {
        private static Application current;
        public Application()
        {
            current = this;
            Resources = PhoneTheme.Resources();
        }

        public static Application Current => current;
        public ResourceDictionary Resources { get; set; }
        public UIElement RootVisual { get; set; }
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Raises UnhandledException; true when a handler marked it handled.</summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }

        /// <summary>
        /// Builds the component's tree from its XAML, which the XAML step keeps as a resource of
        /// the assembly that the URI names (/Assembly;component/Path.xaml).
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>A resource of the named assembly (or of the application's); null when there is none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Stream s = OpenResource(uriResource.OriginalString);
            return s == null ? null : new StreamResourceInfo(s);
        }

        internal static Stream OpenResource(string uri)
        {
            string path = uri.TrimStart('/');
            Assembly assembly = current?.GetType().Assembly;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component >= 0)
            {
                string name = path.Substring(0, component);
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name
                    && Runtime.Loader.AssemblyLoadContext.GetLoadContext(a) == Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Application).Assembly));
                path = path.Substring(component + ";component/".Length);
            }
            return assembly?.GetManifestResourceStream(Uri.UnescapeDataString(path));
        }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel, Yes, No }

    public static class MessageBox
    {
        /// <summary>The answer that the next OK/Cancel message box gets; the host sets it.</summary>
        public static MessageBoxResult Answer { get; set; } = MessageBoxResult.OK;

        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PhoneScreen.Say("message box: " + (string.IsNullOrEmpty(caption) ? "" : caption + " ") + messageBoxText
                + (button == MessageBoxButton.OKCancel ? " [ok/cancel]" : " [ok]"));
            // Nothing is shown and the call does not wait for a user. An OK box returns OK at
            // once; an OK/Cancel box takes the preset Answer, which then goes back to OK, so each
            // preset serves one box.
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            var answer = Answer;
            Answer = MessageBoxResult.OK;
            return answer;
        }
    }

    /// <summary>What the phone said outside the page (message boxes, toasts, launchers); the host prints and clears it.</summary>
    public static class PhoneScreen
    {
        private static readonly List<string> said = new List<string>();
        public static void Say(string line) { lock (said) said.Add(line); }
        public static string[] TakeSaid()
        {
            lock (said) { var lines = said.ToArray(); said.Clear(); return lines; }
        }
    }

    /// <summary>The phone theme's resources that the XAML refers to.</summary>
    internal static class PhoneTheme
    {
        internal static ResourceDictionary Resources()
        {
            var r = new ResourceDictionary();
            // Every theme brush here is the same gray and each style is empty, where the phone's
            // theme gives its own accent, foreground and background colours and text styles.
            foreach (string brush in new[] { "PhoneAccentBrush", "PhoneSubtleBrush", "PhoneChromeBrush", "PhoneForegroundBrush", "PhoneBackgroundBrush" })
                r[brush] = new Media.SolidColorBrush(Media.Colors.Gray);
            r["PhoneFontFamilyNormal"] = new Media.FontFamily("Segoe WP");
            r["PhoneFontSizeNormal"] = 20.0;
            foreach (string style in new[] { "PhoneTextNormalStyle", "PhoneTextTitle1Style", "PhoneTextLargeStyle", "PhoneTextSubtleStyle" })
                r[style] = new Style();
            return r;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream) { Stream = stream; }
        public Stream Stream { get; }
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class JournalEntry
    {
        internal JournalEntry(Uri source, PhoneApplicationPage page) { Source = source; Page = page; }
        public Uri Source { get; }
        internal PhoneApplicationPage Page;
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            string s = uri.OriginalString;
            int q = s.IndexOf('?');
            if (q < 0) return;
            foreach (string pair in s.Substring(q + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                QueryString[Uri.UnescapeDataString(key)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame frame;
        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
        public IEnumerable<JournalEntry> BackStack => frame.BackStack;
        public JournalEntry RemoveBackEntry() => frame.RemoveBackEntry();
    }
}

namespace Microsoft.Phone.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Navigation;
    using Microsoft.Phone.Shell;

    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public IApplicationBar ApplicationBar { get; set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        internal void NavigatingFrom(NavigatingCancelEventArgs e) => OnNavigatingFrom(e);
        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
        internal void BackKey(CancelEventArgs e) => OnBackKeyPress(e);
    }

    /// <summary>
    /// Creates the page whose XAML has the navigated path, keeps the back stack and raises the
    /// navigation events in the phone's order. Navigate returns at once; the page changes when
    /// the dispatcher runs.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<JournalEntry> backStack = new List<JournalEntry>();

        public PhoneApplicationFrame() { }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public Uri Source { get; private set; }
        public bool CanGoBack => backStack.Count > 0;
        public IEnumerable<JournalEntry> BackStack => backStack.AsEnumerable().Reverse().ToArray();

        /// <summary>Raised when the back key leaves the first page: the application closes.</summary>
        internal event EventHandler Exited;

        /// <summary>The navigation asked for last: asking for another while one is pending stops that one, as on the phone.</summary>
        private object request;

        public bool Navigate(Uri source)
        {
            object asked = request = new object();
            Dispatcher.BeginInvoke(() => { if (request == asked) Go(source, NavigationMode.New, null); });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No entries in back stack");
            object asked = request = new object();
            Dispatcher.BeginInvoke(() =>
            {
                if (request != asked || !CanGoBack) return;
                var entry = backStack[backStack.Count - 1];
                Go(entry.Source, NavigationMode.Back, entry);
            });
        }

        public JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack) return null;
            var entry = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            return entry;
        }

        /// <summary>The back key: the page may cancel it; else back, or out of the application.</summary>
        internal void PressBack()
        {
            var e = new CancelEventArgs();
            (Content as PhoneApplicationPage)?.BackKey(e);
            if (e.Cancel) return;
            if (CanGoBack) GoBack();
            else Exited?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The back stack as URIs, oldest first, for tombstoning.</summary>
        internal IEnumerable<Uri> Journal => backStack.Select(b => b.Source);

        /// <summary>Back to the page that was on top when the application was tombstoned.</summary>
        internal void Resume(Uri source) => Go(source, NavigationMode.Back, new JournalEntry(source, null));

        internal void RestoreJournal(IEnumerable<Uri> uris)
        {
            foreach (var uri in uris) backStack.Add(new JournalEntry(uri, null));
        }

        private void Go(Uri source, NavigationMode mode, JournalEntry entry)
        {
            var oldPage = Content as PhoneApplicationPage;
            if (oldPage != null)
            {
                var cancel = new NavigatingCancelEventArgs(source, mode);
                oldPage.NavigatingFrom(cancel);
                if (cancel.Cancel) return;
            }
            PhoneApplicationPage page = entry?.Page;
            try
            {
                if (page == null) page = CreatePage(source);
            }
            catch (Exception ex)
            {
                var failed = new NavigationFailedEventArgs(source, ex);
                NavigationFailed?.Invoke(this, failed);
                if (!failed.Handled) throw;
                return;
            }
            if (mode == NavigationMode.Back) backStack.Remove(entry);
            else if (oldPage != null) backStack.Add(new JournalEntry(Source, oldPage));
            var args = new NavigationEventArgs(page, source) { NavigationMode = mode };
            oldPage?.NavigatedFrom(new NavigationEventArgs(page, source) { NavigationMode = mode });
            oldPage?.RaiseUnloaded();
            Source = source;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext(source);
            Content = page;
            Navigated?.Invoke(this, args);
            page.NavigatedTo(args);
            Dispatcher.BeginInvoke(() => { if (Content == page) { IsLoaded = true; page.RaiseLoaded(); } });
        }

        /// <summary>The page class is the x:Class of the application's XAML at that path.</summary>
        private static PhoneApplicationPage CreatePage(Uri source)
        {
            string path = source.OriginalString.Split('?')[0];
            using (var xaml = Application.OpenResource(path))
            {
                if (xaml == null) throw new InvalidOperationException("No XAML resource at " + path);
                string cls = System.Xml.Linq.XDocument.Load(xaml).Root.Attribute(XamlLoader.X + "Class").Value;
                return (PhoneApplicationPage)Activator.CreateInstance(Application.Current.GetType().Assembly.GetType(cls, true));
            }
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }

    /// <summary>Shows the selected item; setting SelectedIndex raises SelectionChanged.</summary>
    public class Pivot : ItemsControl
    {
        private int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex < 0 && Items.Count > 0 ? 0 : selectedIndex; }
            set
            {
                if (value == SelectedIndex && selectedIndex >= 0) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { OriginalSource = this });
            }
        }

        public object SelectedItem
        {
            get { return SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string value) { Value = value; }
        public string Value { get; }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    /// <summary>
    /// Fetches each page through the phone's network, records Source and offers every
    /// window.external.notify('...') call in the page as a link that the host can tap.
    /// </summary>
    public class WebBrowser : Control
    {
        private static readonly System.Text.RegularExpressions.Regex notify = new System.Text.RegularExpressions.Regex(
            @"<a[^>]*window\.external\.notify\('((?:[^'\\]|\\.)*)'\)[^>]*>(.*?)</a>", System.Text.RegularExpressions.RegexOptions.Singleline);

        public Uri Source { get; private set; }
        public bool IsScriptEnabled { get; set; }
        public event EventHandler<NotifyEventArgs> ScriptNotify;
        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Text and notify value of each link on the page shown.</summary>
        internal List<KeyValuePair<string, string>> Links { get; } = new List<KeyValuePair<string, string>>();
        internal string Title = "";

        /// <summary>The pages navigated to, for the page's history.go(-1).</summary>
        private readonly List<Uri> history = new List<Uri>();

        public void Navigate(Uri uri)
        {
            var navigating = new NavigatingEventArgs(uri);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel) return;
            if (history.Count == 0 || history[history.Count - 1] != uri) history.Add(uri);
            Source = uri;
            var client = new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 };
            client.DownloadStringCompleted += (s, e) =>
            {
                if (Source != uri) return;
                Links.Clear();
                if (e.Error != null)
                {
                    Title = "";
                    NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(uri, e.Error));
                    return;
                }
                var title = System.Text.RegularExpressions.Regex.Match(e.Result, "<title>(.*?)</title>");
                Title = title.Success ? title.Groups[1].Value : "";
                foreach (System.Text.RegularExpressions.Match m in notify.Matches(e.Result))
                    Links.Add(new KeyValuePair<string, string>(System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(m.Groups[2].Value, "<[^>]+>", "")),
                        System.Text.RegularExpressions.Regex.Unescape(System.Net.WebUtility.HtmlDecode(m.Groups[1].Value))));
                Navigated?.Invoke(this, new NavigationEventArgs(null, uri));
                LoadCompleted?.Invoke(this, new NavigationEventArgs(null, uri));
            };
            client.DownloadStringAsync(uri);
        }

        /// <summary>The page's script is not run; "location.reload()" loads the page again, "history.go(-1)" the one before.</summary>
        public object InvokeScript(string scriptName, params string[] args)
        {
            // scriptName is ignored and only the first argument is searched for the two scripts,
            // whereas the phone calls the page's script function of that name with the arguments
            // and returns its result.
            if (args.Length > 0 && args[0].Contains("location.reload()") && Source != null) Navigate(Source);
            if (args.Length > 0 && args[0].Contains("history.go(-1)") && history.Count > 1)
            {
                history.RemoveAt(history.Count - 1);
                Navigate(history[history.Count - 1]);
            }
            return null;
        }

        /// <summary>The page calling window.external.notify(value).</summary>
        internal void Notify(string value) => ScriptNotify?.Invoke(this, new NotifyEventArgs(value));
    }
}

namespace Microsoft.Phone.Shell
{
    using System;
    using System.Collections;
    using System.Windows;

    public enum ApplicationBarMode { Default, Minimized }

    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
        bool IsVisible { get; set; }
        ApplicationBarMode Mode { get; set; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new ArrayList();
        public IList MenuItems { get; } = new ArrayList();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public ApplicationBarMode Mode { get; set; }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        /// <summary>A press: a disabled item does nothing.</summary>
        public void RaiseClick() { if (IsEnabled) Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        private static PhoneApplicationService current;
        public PhoneApplicationService() { current = this; }
        public static PhoneApplicationService Current => current;

        /// <summary>Kept over a tombstoning by the host.</summary>
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseActivated() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
    }

    /// <summary>The Start screen's tiles: the application's own first, then the pinned ones.</summary>
    public class ShellTile
    {
        internal static readonly List<ShellTile> Tiles = new List<ShellTile> { new ShellTile { NavigationUri = new Uri("/", UriKind.Relative) } };

        public Uri NavigationUri { get; internal set; }
        internal string Title;

        public static IEnumerable<ShellTile> ActiveTiles => Tiles.ToArray();

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (Tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                throw new InvalidOperationException("Tiles can only be created when the application is in the foreground");
            // The application stays where it is after pinning here, whereas on the phone creating
            // a tile takes the user to the Start screen and the application is deactivated.
            Tiles.Add(new ShellTile { NavigationUri = navigationUri, Title = initialData?.Title });
            PhoneScreen.Say("pinned to Start: " + initialData?.Title);
        }

        /// <summary>
        /// Only the title is kept; a count or background image in StandardTileData is dropped,
        /// whereas the phone shows them on the tile. A null title keeps the old one.
        /// </summary>
        public void Update(ShellTileData data) { Title = data.Title ?? Title; }

        public void Delete()
        {
            if (Tiles.IndexOf(this) == 0) throw new InvalidOperationException("The application tile cannot be deleted");
            Tiles.Remove(this);
        }
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
    }

    /// <summary>The system tray of a page: visibility, opacity and its progress indicator.</summary>
    public static class SystemTray
    {
        private static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        private static readonly DependencyProperty OpacityProperty = DependencyProperty.RegisterAttached("Opacity", typeof(double), typeof(SystemTray), new PropertyMetadata(1.0));
        private static readonly DependencyProperty ProgressIndicatorProperty = DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);
        public static void SetIsVisible(DependencyObject element, bool isVisible) => element.SetValue(IsVisibleProperty, isVisible);
        public static bool GetIsVisible(DependencyObject element) => (bool)element.GetValue(IsVisibleProperty);
        public static void SetOpacity(DependencyObject element, double opacity) => element.SetValue(OpacityProperty, opacity);
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator) => element.SetValue(ProgressIndicatorProperty, progressIndicator);
        public static ProgressIndicator GetProgressIndicator(DependencyObject element) => (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
    }
}

namespace Microsoft.Phone.Tasks
{
    using System;
    using System.IO;
    using System.Windows;

    public class TaskEventArgs : EventArgs
    {
        public Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; set; }
    }

    /// <summary>Shows the photo chooser; the host completes it with a picture file, or cancels it.</summary>
    public class PhotoChooserTask
    {
        internal static PhotoChooserTask Open;
        public int PixelHeight { get; set; }
        public int PixelWidth { get; set; }
        public event EventHandler<PhotoResult> Completed;
        public void Show()
        {
            // The application keeps running here and Open only records the pending chooser for the
            // host, whereas on the phone Show deactivates the application while the chooser is up.
            Open = this;
            PhoneScreen.Say("photo chooser open");
        }
        internal void Complete(string file)
        {
            Open = null;
            // PixelWidth and PixelHeight are not used: the file's bytes are returned as they are,
            // while the phone offers a crop to that size. This TaskEventArgs has no TaskResult, so
            // a cancel shows only as a null ChosenPhoto, unlike the phone's TaskResult.Cancel.
            var result = new PhotoResult { ChosenPhoto = file == null ? null : new MemoryStream(File.ReadAllBytes(file)) };
            Completed?.Invoke(this, result);
        }
    }

    public class WebBrowserTask
    {
        public string URL { get; set; }
        /// <summary>
        /// Only a line is recorded; the phone would open the browser at URL and deactivate the
        /// application.
        /// </summary>
        public void Show() => PhoneScreen.Say("web browser task: " + URL);
    }
}
