// The phone host (stand-in of the phone that runs elleRia): one run of the application, inside
// its own load context, so that each start is a fresh process. It starts the App as the phone
// does, runs the dispatcher, carries out the user's commands and prints the screen as text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace PhoneHost
{
    /// <summary>
    /// Hosts one run of the phone application and drives it from text commands. Boot builds a
    /// Device, runs Start on the UI thread through Run, and hands back Execute as the entry for
    /// later commands. Start either launches by navigating to the given URI or to the manifest's
    /// DefaultTask page, or activates by restoring the saved State values, back journal and last
    /// page from a tombstone. Execute splits each line into a verb and the rest, runs Do inside
    /// Run, and answers with any complaint followed by the Screen text, which Print builds from the
    /// elements Visible finds on screen. The closed field is the shared end state: once Guard,
    /// Close or "deactivate" sets it, Guard skips every later action and Execute answers only with
    /// that message, except for "__tiles" and "__tombstone", which are checked before it.
    /// </summary>
    internal sealed class Device
    {
        private readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        private readonly DispatcherSynchronizationContext context;
        private Application app;
        private PhoneApplicationFrame frame;
        private string closed;
        private string tombstone;

        static Device()
        {
            WebRequest.RegisterPrefix("http://", WebRequestCreator.ClientHttp);
        }

        private Device()
        {
            context = new DispatcherSynchronizationContext(dispatcher);
        }

        /// <summary>
        /// Starts the application: "launch" from its tile (or a pinned tile's URI), or "activate"
        /// after it was tombstoned. Returns the command entry of this run.
        /// </summary>
        public static Func<string, string> Boot(string how, string uri, string tiles, string state)
        {
            var device = new Device();
            device.Run(() => device.Start(how, uri, tiles, state));
            return device.Execute;
        }

        private void Start(string how, string uri, string tiles, string state)
        {
            if (tiles != null)
                foreach (var tile in JsonSerializer.Deserialize<string[][]>(tiles))
                    ShellTile.Tiles.Add(new ShellTile { NavigationUri = new Uri(tile[0], UriKind.Relative), Title = tile[1] });
            IsolatedStorageFile.GetUserStoreForApplication().CreateDirectory("Shared/ShellContent"); // the phone makes this folder for tile images
            Assembly appAssembly = Assembly.Load("Galdalio.elleRia");
            string firstPage;
            using (var manifest = appAssembly.GetManifestResourceStream("Properties/WMAppManifest.xml"))
                firstPage = "/" + XDocument.Load(manifest).Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            app = (Application)Activator.CreateInstance(appAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            frame = (PhoneApplicationFrame)app.GetType().GetProperty("RootFrame").GetValue(app);
            frame.Exited += (s, e) => Close();
            var service = PhoneApplicationService.Current;
            if (how == "activate")
            {
                var saved = JsonSerializer.Deserialize<Tombstone>(state);
                foreach (var entry in saved.State)
                    service.State[entry.Key] = JsonSerializer.Deserialize(entry.Value[1], Type.GetType(entry.Value[0], true));
                service.RaiseActivated();
                frame.RestoreJournal(saved.Journal.Take(saved.Journal.Length - 1).Select(j => new Uri(j, UriKind.Relative)));
                frame.Resume(new Uri(saved.Journal.Last(), UriKind.Relative));
            }
            else
            {
                service.RaiseLaunching();
                frame.Navigate(new Uri(uri ?? firstPage, UriKind.Relative));
            }
        }

        private class Tombstone
        {
            public Dictionary<string, string[]> State { get; set; }
            public string[] Journal { get; set; }
        }

        /// <summary>Runs an action on the UI thread as the phone would, then lets the dispatcher settle.</summary>
        private void Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            dispatcher.Thread = Thread.CurrentThread;
            try
            {
                Guard(action);
                Settle();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>An exception that the application leaves unhandled closes it, as on the phone.</summary>
        private void Guard(Action action)
        {
            if (closed != null) return;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                if (app == null || !app.RaiseUnhandledException(ex))
                    closed = "the application closed: unhandled " + ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace;
            }
        }

        /// <summary>Runs the dispatcher until nothing is queued or pending for a moment (at most 15 s).</summary>
        private void Settle(double seconds = 0)
        {
            // The loop ends 15 s after the requested quiet time, so work still queued then is left
            // for the next command, whereas the phone's UI thread keeps pumping its queue for as
            // long as the application runs.
            DateTime end = DateTime.Now.AddSeconds(15 + seconds);
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end && closed == null)
            {
                Guard(() => dispatcher.Advance(TimeSpan.Zero));
                Guard(() => dispatcher.RunPending());
                if (dispatcher.IsIdle && DateTime.Now >= until)
                {
                    dispatcher.WaitForWork(100);
                    if (dispatcher.IsIdle) return;
                }
                else dispatcher.WaitForWork(10);
            }
        }

        private string Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "screen";
            string rest = words.Length > 1 ? words[1] : "";
            if (verb == "__tiles")
                return JsonSerializer.Serialize(ShellTile.Tiles.Skip(1).Select(t => new[] { t.NavigationUri.OriginalString, t.Title }).ToArray());
            if (verb == "__tombstone") return tombstone;
            if (closed != null) return closed + "\n(start the application again: start)";
            string error = null;
            Run(() => error = Do(verb, rest));
            return (error != null ? "?? " + error + "\n" : "") + Screen();
        }

        /// <summary>Carries out one user command; returns a complaint when it cannot.</summary>
        private string Do(string verb, string rest)
        {
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "screen":
                    return null;
                case "tap":
                    return Tap(args);
                case "menu":
                    return Menu(args[0], int.Parse(args[1]), string.Join(" ", args.Skip(2)));
                case "appbar":
                    var bar = Page?.ApplicationBar;
                    var item = bar?.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(b => b.Text == rest);
                    if (item == null || !bar.IsVisible) return "no app bar item " + rest;
                    if (!item.IsEnabled) return rest + " is disabled";
                    item.RaiseClick();
                    return null;
                case "type":
                    if (!(Find(args[0]) is TextBox box)) return "no text box " + args[0];
                    box.Focus();
                    box.Text = rest.Length > args[0].Length ? rest.Substring(args[0].Length + 1) : "";
                    return null;
                case "flick":
                    var listener = Listener(args.Length > 1 ? args[1] : null);
                    var swiped = Visible(Page).OfType<Pivot>().FirstOrDefault();
                    if (listener == null && swiped != null && (args[0] == "left" || args[0] == "right"))
                    {
                        swiped.SelectedIndex = (swiped.SelectedIndex + (args[0] == "left" ? 1 : swiped.Items.Count - 1)) % swiped.Items.Count;
                        return null;
                    }
                    if (listener == null) return "nothing here listens for a flick";
                    listener.RaiseFlick(new Dictionary<string, double> { ["right"] = 0, ["down"] = 90, ["left"] = 180, ["up"] = 270 }[args[0]], new Point(240, 400));
                    return null;
                case "drag":
                    var dragged = Listener(args[0]);
                    if (dragged == null) return "nothing named " + args[0] + " can be dragged";
                    dragged.RaiseDrag(new Point(0, 0), args.Skip(1).Select(double.Parse).ToArray());
                    return null;
                case "back":
                    if (InputPrompt.Open != null) InputPrompt.Open.Complete(null);
                    else if (PhotoChooserTask.Open != null) PhotoChooserTask.Open.Complete(null);
                    else frame.PressBack();
                    return null;
                case "answer":
                    MessageBox.Answer = rest == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK;
                    return null;
                case "input":
                    if (InputPrompt.Open == null) return "no input prompt is open";
                    InputPrompt.Open.Complete(rest);
                    return null;
                case "photo":
                    if (PhotoChooserTask.Open == null) return "the photo chooser is not open";
                    if (!System.IO.File.Exists(rest)) return "no file " + rest;
                    PhotoChooserTask.Open.Complete(rest);
                    return null;
                case "link":
                    var browser = Visible(Page).OfType<WebBrowser>().FirstOrDefault();
                    if (browser == null || int.Parse(rest) >= browser.Links.Count) return "no link " + rest;
                    browser.Notify(browser.Links[int.Parse(rest)].Value);
                    return null;
                case "wait":
                    dispatcher.Advance(TimeSpan.FromSeconds(double.Parse(rest)));
                    Settle(1);
                    return null;
                case "deactivate":
                    (frame.Content as PhoneApplicationPage)?.NavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/")) { NavigationMode = NavigationMode.New });
                    PhoneApplicationService.Current.RaiseDeactivated();
                    IsolatedStorageSettings.ApplicationSettings.Save();
                    // State values are kept as pairs of assembly-qualified type name and
                    // System.Text.Json text, so only values that System.Text.Json can write and
                    // read back by their runtime type survive the tombstone; the phone serializes
                    // this dictionary with its data-contract serializer instead.
                    tombstone = JsonSerializer.Serialize(new Tombstone
                    {
                        State = PhoneApplicationService.Current.State.ToDictionary(s => s.Key, s => new[] { s.Value.GetType().AssemblyQualifiedName, JsonSerializer.Serialize(s.Value, s.Value.GetType()) }),
                        Journal = frame.Journal.Append(frame.Source).Select(u => u.OriginalString).ToArray(),
                    });
                    closed = "the application is in the background (tombstoned)";
                    return null;
                case "quit":
                    Close();
                    return null;
                default:
                    return "unknown command " + verb;
            }
        }

        private void Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
            closed = "the application closed";
        }

        private PhoneApplicationPage Page => frame?.Content as PhoneApplicationPage;

        private string Tap(string[] args)
        {
            UIElement target = Find(args[0]) as UIElement;
            if (target == null) return "nothing named " + args[0] + " on screen";
            // Without coordinates a tap lands at (240, 400), the middle of the 480 by 800 portrait
            // screen, whereas on the phone the position is wherever the finger touched.
            Point point = args.Length > 2 ? new Point(double.Parse(args[1]), double.Parse(args[2])) : new Point(240, 400);
            if (target is Pivot pivot && args.Length == 2)
            {
                pivot.SelectedIndex = int.Parse(args[1]);
                return null;
            }
            if (target is Panel panel && args.Length == 2)
            {
                if (int.Parse(args[1]) >= panel.Children.Count) return args[0] + " has no item " + args[1];
                target = panel.Children[int.Parse(args[1])];
            }
            if (target is ItemsControl items && (args.Length == 2 || args.Length == 3))
            {
                int n = int.Parse(args[1]);
                if (n >= items.ItemElements.Count) return args[0] + " has no item " + n;
                if (items is ListBox listBox) listBox.SelectedIndex = n;
                target = Descendants(items.ItemElements[n]).Where(e => e.HasTapHandler || e is ButtonBase || GestureService.Find(e) != null)
                    .Skip(args.Length == 3 ? int.Parse(args[2]) : 0).FirstOrDefault() ?? items.ItemElements[n];
            }
            if (!(target is ButtonBase) && !target.HasTapHandler && GestureService.Find(target) == null)
                target = Descendants(target).FirstOrDefault(e => GestureService.Find(e) != null)
                    ?? Descendants(target).FirstOrDefault(e => e.HasTapHandler || e is ButtonBase) ?? target;
            if (target is ButtonBase button)
            {
                if (button is Control c && !c.IsEnabled) return args[0] + " is disabled";
                button.RaiseClick();
                if (button.HasTapHandler) button.RaiseTap(new System.Windows.Input.GestureEventArgs { Position = point });
            }
            else if (GestureService.Find(target) != null) GestureService.Find(target).RaiseTap(point);
            else
            {
                if (target is Control control) control.Focus();
                target.RaiseTap(new System.Windows.Input.GestureEventArgs { Position = point });
            }
            return null;
        }

        private string Menu(string list, int n, string header)
        {
            if (!(Find(list) is ItemsControl items) || n >= items.ItemElements.Count) return "no item " + n + " in " + list;
            var owner = Descendants(items.ItemElements[n]).OfType<FrameworkElement>().FirstOrDefault(e => e.AttachedMenu != null);
            var item = (owner?.AttachedMenu as ContextMenu)?.ItemElements.OfType<MenuItem>().FirstOrDefault(m => (m.Header as string) == header && m.Visibility == Visibility.Visible);
            if (item == null) return "no menu item " + header;
            item.RaiseClick();
            return null;
        }

        private GestureListener Listener(string name)
        {
            if (name != null) return Find(name) is DependencyObject d ? GestureService.Find(d) : null;
            return Visible(Page).Select(GestureService.Find).FirstOrDefault(l => l != null);
        }

        /// <summary>The element of that name on screen: in the page's names, else anywhere in the visible tree.</summary>
        private object Find(string name)
        {
            var visible = Visible(Page).ToList();
            return visible.OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name && (Page.FindName(name) == e))
                ?? visible.OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
        }

        private static IEnumerable<UIElement> Descendants(UIElement root)
        {
            yield return root;
            foreach (var child in root.VisualChildren)
                foreach (var d in Descendants(child)) yield return d;
        }

        /// <summary>The elements that are on screen: visible, opaque, not slid away, open popups only, the selected pivot item only.</summary>
        private static IEnumerable<UIElement> Visible(UIElement root)
        {
            if (root == null || root.Visibility == Visibility.Collapsed || root.Opacity == 0) yield break;
            // A horizontal offset of 480 or more is treated as slid off the 480-wide portrait
            // screen, so the element and its children count as hidden even though it may still be
            // in the visual tree.
            if (root.RenderTransform is TranslateTransform t && Math.Abs(t.X) >= 480) yield break;
            if (root is Popup popup && !popup.IsOpen) yield break;
            yield return root;
            IEnumerable<UIElement> children = root.VisualChildren;
            if (root is Pivot pivot) children = pivot.ItemElements.Skip(pivot.SelectedIndex).Take(1);
            foreach (var child in children)
                foreach (var d in Visible(child)) yield return d;
        }

        private string Screen()
        {
            var text = new StringBuilder();
            foreach (string said in PhoneScreen.TakeSaid()) text.AppendLine("> " + said);
            if (closed != null) return text + closed;
            var page = Page;
            if (page == null) return text + "(no page)";
            text.AppendLine("== " + frame.Source.OriginalString);
            Print(page, text, "");
            var bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                text.AppendLine("app bar: " + string.Join("  ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => "[" + b.Text + (b.IsEnabled ? "" : " (disabled)") + "]")));
                if (bar.MenuItems.Count > 0)
                    text.AppendLine("menu: " + string.Join("  ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(b => "[" + b.Text + "]")));
            }
            var progress = SystemTray.GetProgressIndicator(page);
            if (progress != null && progress.IsVisible && SystemTray.GetIsVisible(page)) text.AppendLine("progress: " + progress.Text);
            if (InputPrompt.Open != null) text.AppendLine("input prompt open: " + InputPrompt.Open.Title + InputPrompt.Open.Message);
            if (PhotoChooserTask.Open != null) text.AppendLine("photo chooser open");
            foreach (var toast in ToastPrompt.Showing) text.AppendLine("toast: " + toast.Title + toast.Message);
            if (ShellTile.Tiles.Count > 1)
                text.AppendLine("start tiles: " + string.Join("  ", ShellTile.Tiles.Skip(1).Select((t, i) => i + ": " + t.Title)));
            return text.ToString().TrimEnd();
        }

        /// <summary>Prints an element and what it holds: texts, text boxes, buttons, images, lists with item indexes, web pages.</summary>
        private void Print(UIElement e, StringBuilder text, string indent)
        {
            if (!Visible(e).Any()) return;
            string name = (e as FrameworkElement)?.Name;
            string label = string.IsNullOrEmpty(name) || Page.FindName(name) != e ? "" : "[" + name + "] ";
            switch (e)
            {
                case TextBlock block:
                    if (block.Text.Trim().Length > 0) text.AppendLine(indent + label + block.Text.TrimEnd());
                    return;
                case TextBox box:
                    text.AppendLine(indent + label + "text box: \"" + box.Text + "\"");
                    return;
                case ButtonBase button when !(button.Content is UIElement):
                    if (button.Content != null || label.Length > 0)
                        text.AppendLine(indent + label + "button " + button.Content + (button is Control c && !c.IsEnabled ? " (disabled)" : ""));
                    return;
                case Image image when image.Source != null:
                    text.AppendLine(indent + label + "image " + (image.Source as System.Windows.Media.Imaging.BitmapImage)?.UriSource);
                    return;
                case UserControl control when label.Length > 0 && control != Page:
                    var inner = new StringBuilder();
                    foreach (var child in control.VisualChildren) Print(child, inner, "");
                    var lines = inner.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd()).ToArray();
                    if (lines.Length <= 2) text.AppendLine(indent + label + string.Join(" | ", lines.Select(l => l.Trim())));
                    else text.AppendLine(indent + label.TrimEnd() + "\n" + string.Join("\n", lines.Select(l => indent + "  " + l)));
                    return;
                case ProgressBar bar when !bar.IsIndeterminate && label.Length > 0:
                    text.AppendLine(indent + label + "progress " + bar.Value);
                    return;
                case WebBrowser browser:
                    text.AppendLine(indent + label + "web page " + browser.Source + (browser.Title.Length > 0 ? " \"" + browser.Title + "\"" : ""));
                    for (int i = 0; i < browser.Links.Count; i++) text.AppendLine(indent + "  link " + i + ": " + browser.Links[i].Key);
                    return;
                case Pivot pivot:
                    text.AppendLine(indent + label + "pivot: " + string.Join("  ", pivot.Items.OfType<PivotItem>().Select((p, i) => i == pivot.SelectedIndex ? "*" + p.Header + "*" : p.Header?.ToString())));
                    foreach (var selected in pivot.ItemElements.Skip(pivot.SelectedIndex).Take(1)) Print(selected, text, indent);
                    return;
                case ItemsControl items:
                    var elements = items.ItemElements;
                    int first = 0, count = elements.Count;
                    var viewer = items.VisualChildren.FirstOrDefault() as ScrollViewer;
                    if (viewer != null && elements.Count > 0)
                    {
                        first = Math.Min((int)viewer.VerticalOffset, elements.Count - 1);
                        count = items.Items[0] is UIElement ? 1 : elements.Count - first;
                    }
                    text.AppendLine(indent + label + "list:" + (elements.Count == 0 ? " (empty)" : ""));
                    for (int i = first; i < first + count; i++)
                    {
                        var line = new StringBuilder();
                        Print(elements[i], line, "");
                        string content = string.Join(" | ", line.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));
                        text.AppendLine(indent + "  " + i + ": " + (items is ListBox lb && lb.SelectedIndex == i ? "(selected) " : "") + content);
                    }
                    return;
            }
            foreach (var child in e.VisualChildren) Print(child, text, e is Popup ? indent + "  " : indent);
        }
    }
}
