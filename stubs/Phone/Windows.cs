// Stand-in for the Windows Phone 7 platform (Silverlight for the phone): the System.Windows core
// types. Nothing is drawn; what a person would see is the state of the element tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;
using PhoneStandIn;

namespace System.Windows
{
    public class DependencyObject
    {
        public Dispatcher Dispatcher => Dispatcher.Ui;
    }

    public enum Visibility { Visible, Collapsed }
    public enum TextWrapping { NoWrap, Wrap }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Size a, Size b) => !(a == b);
        public override bool Equals(object o) => o is Size s && s == this;
        public override int GetHashCode() => (Width, Height).GetHashCode();
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
        public Size PreviousSize { get; internal set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        /// <summary>The phone asks the person; here the host answers.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Handset.Messages.Add(caption + ": " + messageBoxText);
            return Handset.AnswerMessageBox(caption, messageBoxText, button);
        }
    }

    public class ResourceDictionary : IEnumerable
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        public object this[object key]
        {
            get => items.TryGetValue(key, out var v) ? v : null;
            set => items[key] = value;
        }
        public void Add(object key, object value) => items.Add(key, value);
        public bool Contains(object key) => items.ContainsKey(key);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Media.Transform RenderTransform { get; set; }
        public event Input.MouseButtonEventHandler MouseLeftButtonUp;
        internal Microsoft.Phone.Controls.GestureListener GestureListener;
        internal Microsoft.Phone.Controls.ContextMenu ContextMenu;
        internal void RaiseMouseLeftButtonUp() => MouseLeftButtonUp?.Invoke(this, new Input.MouseButtonEventArgs { OriginalSource = this });
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        bool hasDataContext;
        internal Dictionary<string, object> NameScope;
        internal List<Binder> Bindings;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public DependencyObject Parent { get; internal set; }

        /// <summary>Inherited from the parent chain unless set here.</summary>
        public object DataContext
        {
            get => hasDataContext ? dataContext : (Parent as FrameworkElement)?.DataContext;
            set { dataContext = value; hasDataContext = true; Binder.Refresh(this); }
        }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        public object FindName(string name)
        {
            for (var e = this; e != null; e = e.Parent as FrameworkElement)
                if (e.NameScope != null)
                    return e.NameScope.TryGetValue(name, out var found) ? found : null;
            return null;
        }

        internal bool HasLoadedHandlers => Loaded != null;
        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        /// <summary>The one element or value that a content control, border or page holds.</summary>
        internal object Single;

        internal void SetSingle(object value)
        {
            Release(Single);
            Single = value;
            Adopt(value);
        }

        /// <summary>The elements below this one in the tree.</summary>
        internal virtual IEnumerable<object> LogicalChildren => Single == null ? Enumerable.Empty<object>() : new[] { Single };

        internal IEnumerable<object> AllChildren => ContextMenu == null ? LogicalChildren : LogicalChildren.Append(ContextMenu);

        internal void Adopt(object child)
        {
            if (child is FrameworkElement fe)
            {
                fe.Parent = this;
                Binder.Refresh(fe);
            }
        }

        internal static void Release(object child)
        {
            if (child is FrameworkElement fe) fe.Parent = null;
        }
    }

    public class FrameworkTemplate
    {
        internal System.Xml.Linq.XElement Xml;
        internal object Component;
        internal List<object> Ancestors;
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() => (DependencyObject)XamlLoader.LoadTemplate(this);
    }

    [ContentProperty("ApplicationLifetimeObjects")]
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Returns whether the app marked the exception handled.</summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);

        /// <summary>"Assembly;component/path" names a resource embedded in that assembly.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var stream = OpenResource(uriResource.OriginalString);
            return stream == null ? null : new StreamResourceInfo { Stream = stream };
        }

        internal static Stream OpenResource(string location)
        {
            // Only the "Assembly;component/path" form is understood, and the path is used as the
            // manifest resource name. The phone also opens files of the app's package given as a
            // plain relative path, and that form is not read here.
            var parts = location.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0]);
            return assembly?.GetManifestResourceStream(parts[1]);
        }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; internal set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Threading
{
    /// <summary>The one UI thread's queue. The host pumps it (see Handset).</summary>
    public class Dispatcher
    {
        internal static Dispatcher Ui;
        readonly System.Collections.Concurrent.ConcurrentQueue<Action> queue = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        internal readonly System.Threading.AutoResetEvent Signal = new System.Threading.AutoResetEvent(false);
        internal System.Threading.Thread Thread;

        public bool CheckAccess() => System.Threading.Thread.CurrentThread == Thread;

        public DispatcherOperation BeginInvoke(Action a)
        {
            queue.Enqueue(a);
            Signal.Set();
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args) => BeginInvoke(() => d.DynamicInvoke(args));

        internal bool RunOne()
        {
            if (!queue.TryDequeue(out var a)) return false;
            Handset.Execute(a);
            return true;
        }
    }

    public class DispatcherOperation { }
}
