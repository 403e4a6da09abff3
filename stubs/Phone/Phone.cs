// Stand-in for the Windows Phone 7 platform: the Microsoft.Phone types (pages, frame, pivot and
// panorama, application bar, lifecycle service, tasks, license), the phone toolkit's types, the
// application settings store and System.Net.HttpUtility. Tasks and message boxes go to the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using PhoneStandIn;

namespace Microsoft.Phone.Controls
{
    public class OrientationChangedEventArgs : EventArgs { }

    public class PhoneApplicationPage : Page
    {
        public Shell.IApplicationBar ApplicationBar { get; set; }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { }
        internal void RaiseBackKeyPress(CancelEventArgs e) => OnBackKeyPress(e);
    }

    public class PhoneApplicationFrame : Frame
    {
        /// <summary>
        /// Each frame that is built registers itself with the host, which the phone's frame does
        /// not do. The last frame built replaces any earlier one there.
        /// </summary>
        public PhoneApplicationFrame() { Handset.Frame = this; }
    }

    public class TransitionFrame : PhoneApplicationFrame { }

    /// <summary>Pivot and Panorama show the first item until another is picked.</summary>
    public class Pivot : Selector
    {
        public object Title { get; set; }
        internal override void OnViewChanged(List<object> old, bool newSource)
        {
            base.OnViewChanged(old, newSource);
            if (SelectedIndex < 0 && View.Count > 0) SelectQuietly(0);
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Panorama : Pivot { }

    public class PanoramaItem : PivotItem { }

    /// <summary>Holds the HTML or address it was given; nothing is rendered.</summary>
    public class WebBrowser : Control
    {
        public string Html { get; private set; }
        public Uri Source { get; private set; }
        public bool IsScriptEnabled { get; set; }
        public void NavigateToString(string html) => Html = html;
        public void Navigate(Uri uri) => Source = uri;
    }

    public enum SlideTransitionMode { SlideUpFadeIn, SlideUpFadeOut, SlideDownFadeIn, SlideDownFadeOut, SlideLeftFadeIn, SlideLeftFadeOut, SlideRightFadeIn, SlideRightFadeOut }

    public interface ITransition
    {
        event EventHandler Completed;
        void Begin();
        void Stop();
    }

    public abstract class TransitionElement : DependencyObject
    {
        public abstract ITransition GetTransition(UIElement element);
    }

    public class SlideTransition : TransitionElement
    {
        public SlideTransitionMode Mode { get; set; }
        public override ITransition GetTransition(UIElement element) => new Transition();
    }

    /// <summary>Completes at once.</summary>
    class Transition : ITransition
    {
        public event EventHandler Completed;
        /// <summary>
        /// Completed fires inside Begin, before Begin returns, so a handler added after the call
        /// never runs. The toolkit's transitions finish later, when their animation ends.
        /// </summary>
        public void Begin() => Completed?.Invoke(this, EventArgs.Empty);
        public void Stop() { }
    }

    public class GestureEventArgs : EventArgs { }

    public class FlickGestureEventArgs : GestureEventArgs { }

    public class GestureListener
    {
        public event EventHandler<FlickGestureEventArgs> Flick;
        public event EventHandler<GestureEventArgs> DoubleTap;
        internal void RaiseFlick(object sender) => Flick?.Invoke(sender, new FlickGestureEventArgs());
        internal void RaiseDoubleTap(object sender) => DoubleTap?.Invoke(sender, new GestureEventArgs());
    }

    public static class GestureService
    {
        public static GestureListener GetGestureListener(DependencyObject obj) => ((UIElement)obj).GestureListener ??= new GestureListener();
        public static void SetGestureListener(DependencyObject obj, GestureListener value) => ((UIElement)obj).GestureListener = value;
    }

    public class ContextMenu : ItemsControl { }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;
        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
    }

    /// <summary>The menu takes its owner's DataContext, as the toolkit's does.</summary>
    public static class ContextMenuService
    {
        public static ContextMenu GetContextMenu(DependencyObject obj) => ((UIElement)obj).ContextMenu;
        public static void SetContextMenu(DependencyObject obj, ContextMenu value)
        {
            ((UIElement)obj).ContextMenu = value;
            ((FrameworkElement)obj).Adopt(value);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    /// <summary>The lifecycle events come from the host (Handset).</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        /// <summary>
        /// State lives only in this object's memory. The phone keeps it while the app is
        /// deactivated and hands it back on activation, and nothing here does that.
        /// </summary>
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
        internal void RaiseActivated() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
    }

    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public static class SystemTray
    {
        /// <summary>
        /// Does nothing here; on the phone this shows or hides the system tray for the page.
        /// </summary>
        public static void SetIsVisible(DependencyObject element, bool isVisible) { }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications, Music }

    /// <summary>Showing a task records it for the host to print.</summary>
    public abstract class ShownTask
    {
        /// <summary>
        /// On the phone, opening a task leaves the app and raises Deactivated. Here the task is
        /// only added to the host's list and the app keeps running.
        /// </summary>
        public void Show() => Handset.Tasks.Add(this);
    }

    public class EmailComposeTask : ShownTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public class SmsComposeTask : ShownTask
    {
        public string To { get; set; }
        public string Body { get; set; }
    }

    public class WebBrowserTask : ShownTask
    {
        public string URL { get; set; }
    }

    public class MarketplaceDetailTask : ShownTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
    }

    public class MarketplaceSearchTask : ShownTask
    {
        public string SearchTerms { get; set; }
        public MarketplaceContentType ContentType { get; set; }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>Answers trial (unpaid) unless a test's own call set Handset.Trial.</summary>
    public sealed class LicenseInformation
    {
        public bool IsTrial() => Handset.Trial;
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Typed values kept in memory and written to the app's isolated store on Save(), so that a
    /// new start reads them back.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        public object this[string key]
        {
            get => values[key];
            set => values[key] = value;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            bool found = values.TryGetValue(key, out var v) && v is T;
            value = found ? (T)v : default;
            return found;
        }

        public void Save()
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create));
            foreach (var pair in values)
                writer.WriteLine(string.Join("\t", Uri.EscapeDataString(pair.Key), pair.Value.GetType().FullName,
                    Uri.EscapeDataString(Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture))));
        }

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return settings;
            using var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var f = line.Split('\t');
                // A value comes back only when Type.GetType finds its type by full name and
                // Convert.ChangeType can make it from a string, as with numbers, booleans and
                // strings. The phone's class stores its values with data contracts instead, so
                // other kinds of value it would restore do not come back the same way here.
                settings.values[Uri.UnescapeDataString(f[0])] = Convert.ChangeType(Uri.UnescapeDataString(f[2]),
                    Type.GetType(f[1]), System.Globalization.CultureInfo.InvariantCulture);
            }
            return settings;
        }
    }
}

namespace System.Net
{
    /// <summary>The phone's HttpUtility, handing on to WebUtility.</summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string url) => WebUtility.UrlEncode(url);
        public static string UrlDecode(string url) => WebUtility.UrlDecode(url);
    }
}
