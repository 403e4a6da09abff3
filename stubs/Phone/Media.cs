// Stand-in for the Windows Phone 7 platform (Silverlight for the phone): media, shapes, input and
// navigation types. Brushes, images and animations only hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    /// <summary>
    /// The phone's Colors class names many more colours, Black, White and Red among them. Only
    /// these two exist here, so a brush written in XAML with another colour name is left unset.
    /// </summary>
    public static class Colors
    {
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public abstract class ImageSource : DependencyObject { }

    public class Transform : DependencyObject { }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
    }

    [ContentProperty("Children")]
    public class TransformGroup : Transform
    {
        public List<Transform> Children { get; } = new List<Transform>();
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource { }

    /// <summary>Keeps the address; the stand-in never downloads or decodes the picture.</summary>
    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject { }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    /// <summary>Begin and Stop only record whether the animation runs.</summary>
    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();
        public bool IsRunning { get; private set; }
        /// <summary>
        /// IsRunning stays true until Stop is called. Unlike the phone's storyboard, nothing ends
        /// after a duration, there is no Completed event and no target property changes.
        /// </summary>
        public void Begin() => IsRunning = true;
        public void Stop() => IsRunning = false;
    }
}

namespace System.Windows.Shapes
{
    /// <summary>
    /// The phone's Path draws geometry from Data with Fill and Stroke. This one has none of those
    /// properties, so the XAML loader here skips such attributes.
    /// </summary>
    public class Path : FrameworkElement { }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs { }

    public enum InputScopeNameValue { Default, Number, Search, Text, Url, EmailSmtpAddress, TelephoneNumber }

    public class InputScopeName
    {
        public InputScopeNameValue NameValue { get; set; }
    }

    [ContentProperty("Names")]
    public class InputScope
    {
        public List<InputScopeName> Names { get; } = new List<InputScopeName>();
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, object content) { Uri = uri; Content = content; }
        public Uri Uri { get; }
        public object Content { get; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public Uri Uri { get; internal set; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Uri Uri { get; internal set; }
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
    }

    /// <summary>The query of the page's address, each value unescaped once.</summary>
    public sealed class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            var parts = uri.OriginalString.Split(new[] { '?' }, 2);
            if (parts.Length < 2) return;
            foreach (var pair in parts[1].Split('&').Where(p => p.Length > 0))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                QueryString[kv[0]] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
        }

        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        readonly Controls.Frame frame;
        internal NavigationService(Controls.Frame frame) { this.frame = frame; }
        public bool CanGoBack => frame.CanGoBack;
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
    }
}

// Namespaces that the app only names in a using directive. A namespace is seen from another
// assembly only through a type in it, so each holds one internal placeholder.
namespace System.Windows.Ink { internal static class Placeholder { } }
namespace System.Windows.Documents { internal static class Placeholder { } }
namespace Microsoft.Phone.Info { internal static class Placeholder { } }
namespace ImageTools { internal static class Placeholder { } }
namespace ImageTools.IO.Jpeg { internal static class Placeholder { } }
namespace ImageTools.IO.Png { internal static class Placeholder { } }

namespace ImageTools.IO
{
    /// <summary>The app registers decoders; the stand-in decodes no images.</summary>
    public static class Decoders
    {
        public static void AddDecoder<TDecoder>() { }
    }
}

namespace ImageTools.IO.Gif
{
    public class GifDecoder { }
}
