// Stand-in for the Windows Phone 7 platform: the handset itself, as seen by the host program that
// plays the phone's part (example/ and the tests). It runs the UI thread's queue, starts the app,
// raises the lifecycle events, takes a person's input and describes what the screen holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    public static class Handset
    {
        /// <summary>What LicenseInformation.IsTrial() answers: trial, unless a test sets it.</summary>
        public static bool Trial { get; set; } = true;

        /// <summary>Tasks the app showed (e-mail, SMS, browser, marketplace), oldest first.</summary>
        public static List<object> Tasks { get; } = new List<object>();

        /// <summary>Message boxes the app showed, as "caption: text".</summary>
        public static List<string> Messages { get; } = new List<string>();

        /// <summary>Answers a message box (caption, text, buttons); by default OK.</summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> AnswerMessageBox { get; set; } = (c, t, b) => MessageBoxResult.OK;

        /// <summary>The exception that ended the app, when the app left it unhandled.</summary>
        public static Exception Crash { get; private set; }

        /// <summary>True once Back on the first page closed the app.</summary>
        public static bool Closed { get; private set; }

        public static PhoneApplicationFrame Frame { get; internal set; }
        public static PhoneApplicationPage Page => Frame?.Content as PhoneApplicationPage;
        internal static object Focused;

        /// <summary>
        /// Makes the calling thread the UI thread, creates the app, raises Launching and opens the
        /// first page, as the phone does when the app is started from the start screen.
        /// </summary>
        public static Application Start(Func<Application> createApp, string firstPage = "/MainPage.xaml")
        {
            Crash = null;
            Closed = false;
            Focused = null;
            Frame = null;
            Dispatcher.Ui = new Dispatcher { Thread = Thread.CurrentThread };
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            Application app = null;
            Run(() => app = createApp());
            Run(() => PhoneApplicationService.Current.RaiseLaunching());
            Run(() => Frame.Navigate(new Uri(firstPage, UriKind.Relative)));
            return app;
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Dispatcher.Ui.BeginInvoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>
        /// Runs one piece of work on the UI thread as the phone does: an exception that escapes it
        /// goes to Application.UnhandledException, and one left unhandled ends the app.
        /// </summary>
        internal static void Execute(Action action)
        {
            if (Crash != null) return;
            try { action(); }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException tie && tie.InnerException != null) ex = tie.InnerException;
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(ex)) Crash = ex;
            }
        }

        /// <summary>Does an action on the UI thread, then runs the queued work until it is empty.</summary>
        public static void Run(Action action)
        {
            Execute(action);
            while (Dispatcher.Ui.RunOne()) { }
        }

        /// <summary>Runs the queue until the condition holds; false when the time ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                while (Dispatcher.Ui.RunOne()) { }
                if (condition() || Crash != null) return condition();
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return false;
                Dispatcher.Ui.Signal.WaitOne(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>
        /// Runs the queue until nothing has arrived for a while and the page shows no busy
        /// indicator, as a person waits for an answer from the network.
        /// </summary>
        public static void Settle(int quietMs = 500, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            do { while (Dispatcher.Ui.RunOne()) { } }
            while (DateTime.UtcNow < end && (Dispatcher.Ui.Signal.WaitOne(quietMs) || Busy()));
            while (Dispatcher.Ui.RunOne()) { }
        }

        static bool Busy() => Crash == null && Descendants(Page).OfType<ProgressBar>().Any(p => p.IsIndeterminate && IsShown(p));

        // ----- lifecycle -----

        public static void Deactivate() => Run(() => PhoneApplicationService.Current.RaiseDeactivated());
        public static void Activate() => Run(() => PhoneApplicationService.Current.RaiseActivated());

        /// <summary>The hardware Back key: the page may cancel; on the first page the app closes.</summary>
        public static void Back() => Run(() =>
        {
            var args = new CancelEventArgs();
            Page?.RaiseBackKeyPress(args);
            if (args.Cancel) return;
            if (Frame.CanGoBack) Frame.GoBack();
            else
            {
                PhoneApplicationService.Current.RaiseClosing();
                Closed = true;
            }
        });

        // ----- input -----

        /// <summary>
        /// An element of the current page by x:Name, or else by the text it shows (buttons, list
        /// rows, check boxes, pivot headers); those in view first, then visible ones.
        /// </summary>
        public static object Find(string nameOrText)
        {
            var all = Descendants(Page).Prepend(Page).ToList();
            return all.FirstOrDefault(e => (e as FrameworkElement)?.Name == nameOrText)
                ?? all.Where(e => IsShown(e, true)).FirstOrDefault(e => Label(e) == nameOrText)
                ?? all.Where(e => IsShown(e)).FirstOrDefault(e => Label(e) == nameOrText)
                ?? all.FirstOrDefault(e => Label(e) == nameOrText)
                ?? throw new ArgumentException("Nothing on the page is named or shows \"" + nameOrText + "\"");
        }

        /// <summary>Taps a button, hyperlink, check box, radio button, list row or pivot header.</summary>
        public static void Tap(string nameOrText) => Tap(Find(nameOrText));

        public static void Tap(object element) => Run(() =>
        {
            if (element is Control c && !c.IsEnabled) return;
            if (element is ButtonBase button) button.OnClick();
            else if (element is FrameworkElement fe && fe.Parent is Selector list) list.SelectedIndex = list.Rows.IndexOf(fe);
            else if (element is UIElement ui) ui.RaiseMouseLeftButtonUp();
        });

        /// <summary>Focuses a text box, types the text in place of what it held, and leaves it.</summary>
        public static void Type(string name, string text)
        {
            var box = (TextBox)Find(name);
            Run(() => box.Focus());
            Run(() => box.Text = text);
            Leave();
        }

        /// <summary>Moves the focus off the focused element, raising its LostFocus.</summary>
        public static void Leave() => Run(() =>
        {
            var focused = Focused as Control;
            Focused = null;
            focused?.RaiseLostFocus();
        });

        public static void Check(string name, bool isChecked = true)
        {
            var box = (ToggleButton)Find(name);
            if (box.IsChecked != isChecked) Tap(box);
        }

        /// <summary>Picks the row of a list, or the item of a pivot or panorama, by index.</summary>
        public static void Pick(string listName, int index)
        {
            var list = (Selector)Find(listName);
            Run(() => list.SelectedIndex = index);
        }

        public static void AppBar(string text) => Press(Page.ApplicationBar?.Buttons, text);

        public static void Menu(string text) => Press(Page.ApplicationBar?.MenuItems, text);

        /// <summary>Taps an application bar button or menu item; a disabled one does nothing.</summary>
        static void Press(IList items, string text)
        {
            var item = items?.OfType<ApplicationBarMenuItem>().FirstOrDefault(i => i.Text == text)
                ?? throw new ArgumentException("The application bar has no \"" + text + "\"");
            if (item.IsEnabled) Run(() => item.RaiseClick());
        }

        /// <summary>Holds a list row and taps an item of its context menu.</summary>
        public static void RowMenu(string listName, int row, string header)
        {
            var list = (ItemsControl)Find(listName);
            var menu = Descendants(list.Rows[row]).Prepend(list.Rows[row]).OfType<UIElement>()
                .Select(e => e.ContextMenu).First(m => m != null);
            var item = menu.Rows.OfType<MenuItem>().First(m => (m.Header as string) == header);
            Run(() => item.RaiseClick());
        }

        public static void Flick(string name)
        {
            var element = (UIElement)Find(name);
            Run(() => GestureService.GetGestureListener(element).RaiseFlick(element));
        }

        public static void DoubleTap(string name)
        {
            var element = (UIElement)Find(name);
            Run(() => GestureService.GetGestureListener(element).RaiseDoubleTap(element));
        }

        // ----- the screen -----

        internal static IEnumerable<object> Descendants(object element)
        {
            if (!(element is FrameworkElement fe)) yield break;
            foreach (var child in fe.AllChildren)
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        /// <summary>Whether the element is on screen; in view also leaves out the panorama's other items.</summary>
        static bool IsShown(object e, bool inView = false)
        {
            for (var f = e as FrameworkElement; f != null; f = f.Parent as FrameworkElement)
            {
                if (f.Visibility == Visibility.Collapsed) return false;
                if (f.Parent is Pivot p && (inView || !(p is Panorama)) && p.SelectedItem != f) return false;
            }
            return true;
        }

        /// <summary>The text an element shows, or null.</summary>
        static string Label(object e) => e switch
        {
            TextBlock t => t.Text,
            ContentControl c when c.Content is string s => s,
            PivotItem p => p.Header as string,
            MenuItem m => m.Header as string,
            _ => null,
        };

        /// <summary>The current page as text: what a person would see on the screen.</summary>
        public static string Describe()
        {
            var sb = new StringBuilder();
            if (Page == null) return "(no page)";
            sb.AppendLine("== " + Page.GetType().Name + " ==");
            Describe(Page, sb, "");
            if (Page.ApplicationBar is IApplicationBar bar && bar.IsVisible)
            {
                sb.AppendLine("appbar: " + string.Join("  ", bar.Buttons.OfType<ApplicationBarMenuItem>().Select(Item)));
                if (bar.MenuItems.Count > 0) sb.AppendLine("menu:   " + string.Join("  ", bar.MenuItems.OfType<ApplicationBarMenuItem>().Select(Item)));
            }
            return sb.ToString();
        }

        static string Item(ApplicationBarMenuItem i) => "[" + i.Text + (i.IsEnabled ? "" : " (off)") + "]";

        static void Describe(object e, StringBuilder sb, string indent)
        {
            if (e is UIElement ui && ui.Visibility == Visibility.Collapsed) return;
            string name = (e as FrameworkElement)?.Name;
            string tag = string.IsNullOrEmpty(name) ? "" : " #" + name;
            string off = e is Control c && !c.IsEnabled ? " (off)" : "";
            switch (e)
            {
                case string s:
                    sb.AppendLine(indent + s);
                    return;
                case TextBlock t:
                    if (t.Text.Length > 0) sb.AppendLine(indent + t.Text + tag);
                    return;
                case TextBox box:
                    sb.AppendLine(indent + "box" + tag + ": \"" + box.Text + "\"" + off);
                    return;
                case RadioButton r:
                    sb.AppendLine(indent + (r.IsChecked == true ? "(o) " : "( ) ") + r.Content + tag + off);
                    return;
                case CheckBox x:
                    sb.AppendLine(indent + (x.IsChecked == true ? "[x] " : "[ ] ") + x.Content + tag + off);
                    return;
                case ButtonBase b:
                    sb.AppendLine(indent + "<" + Text(b.Content) + ">" + tag + off);
                    return;
                case Image img:
                    sb.AppendLine(indent + "image" + tag + " " + (img.Source as BitmapImage)?.UriSource);
                    return;
                case WebBrowser web:
                    var html = System.Text.RegularExpressions.Regex.Replace(web.Html ?? web.Source?.ToString() ?? "", "<[^>]*>", " ");
                    sb.AppendLine(indent + "web" + tag + ": " + System.Text.RegularExpressions.Regex.Replace(html, @"\s+", " ").Trim());
                    return;
                case ProgressBar _:
                    sb.AppendLine(indent + "(busy)");
                    return;
                case Pivot pivot:
                    sb.AppendLine(indent + (pivot is Panorama ? "panorama" : "pivot") + tag + " " + Text(pivot.Title));
                    for (int i = 0; i < pivot.Rows.Count; i++)
                    {
                        var item = (PivotItem)pivot.Rows[i];
                        if (item.Visibility == Visibility.Collapsed) continue;
                        bool shown = pivot is Panorama || i == pivot.SelectedIndex;
                        sb.AppendLine(indent + "  {" + i + "} " + Text(item.Header) + (i == pivot.SelectedIndex ? " *" : ""));
                        if (shown) Describe(item.Content, sb, indent + "    ");
                    }
                    return;
                case ItemsControl list:
                    sb.AppendLine(indent + "list" + tag + ":");
                    for (int i = 0; i < list.Rows.Count; i++)
                    {
                        var row = list.Rows[i];
                        if (row.Visibility == Visibility.Collapsed) continue;
                        var menu = Descendants(row).Prepend(row).OfType<UIElement>().Select(m => m.ContextMenu).FirstOrDefault(m => m != null);
                        sb.AppendLine(indent + "  [" + i + "] " + Text(row) + (list is Selector s && s.SelectedIndex == i ? " *" : "")
                            + (menu == null ? "" : "  (hold: " + string.Join(", ", menu.Rows.OfType<MenuItem>().Select(m => m.Header)) + ")"));
                    }
                    return;
            }
            if (e is FrameworkElement fe)
                foreach (var child in fe.LogicalChildren) Describe(child, sb, indent);
        }

        /// <summary>The visible texts of an element and what it holds, joined.</summary>
        static string Text(object e)
        {
            if (e == null) return "";
            if (e is string s) return s;
            if (!(e is FrameworkElement)) return e.ToString();
            var sb = new StringBuilder();
            Describe(e, sb, "");
            return string.Join(" | ", sb.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        /// <summary>A shown task as text: its kind and the values it was given.</summary>
        public static string Describe(object task) => task.GetType().Name + " " + string.Join(", ",
            task.GetType().GetProperties().Select(p => p.Name + "=" + p.GetValue(task)));
    }
}
