// Stand-in for the Windows Phone 7 platform: the run-time XAML loader behind
// Application.LoadComponent, and the data bindings that it sets up.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace PhoneStandIn
{
    /// <summary>Builds the element tree of a XAML file onto its component (the x:Class instance).</summary>
    static class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces =
        {
            "System.Windows.Controls", "System.Windows", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes", "System.Windows.Input",
        };
        static readonly Dictionary<string, Type> pageTypes = new Dictionary<string, Type>();
        static readonly Dictionary<XName, Type> types = new Dictionary<XName, Type>();

        class Context
        {
            public object Component;
            public Dictionary<string, object> Scope;
        }

        public static void Load(object component, Uri uri)
        {
            XDocument doc;
            using (var stream = Application.OpenResource(uri.OriginalString))
                doc = XDocument.Load(stream ?? throw new ArgumentException("No XAML resource " + uri));
            var ctx = new Context { Component = component, Scope = new Dictionary<string, object>() };
            if (component is FrameworkElement fe) fe.NameScope = ctx.Scope;
            Build(doc.Root, component, ctx, new List<object>());
        }

        public static object LoadTemplate(FrameworkTemplate template)
        {
            var ctx = new Context { Component = template.Component, Scope = new Dictionary<string, object>() };
            var root = Build(template.Xml, null, ctx, template.Ancestors);
            if (root is FrameworkElement fe) fe.NameScope = ctx.Scope;
            return root;
        }

        /// <summary>The x:Class of the app's XAML at that path ("/MainPage.xaml"), or null.</summary>
        public static Type PageType(string path)
        {
            if (pageTypes.TryGetValue(path, out var type)) return type;
            var assembly = Application.Current.GetType().Assembly;
            using (var stream = assembly.GetManifestResourceStream(path.TrimStart('/')))
            {
                var name = stream == null ? null : (string)XDocument.Load(stream).Root.Attribute(XName.Get("Class", X));
                type = name == null ? null : assembly.GetType(name);
            }
            return pageTypes[path] = type;
        }

        static object Build(XElement el, object obj, Context ctx, List<object> ancestors)
        {
            obj ??= Activator.CreateInstance(ResolveType(el.Name) ?? throw new InvalidOperationException("Unknown XAML element " + el.Name));
            if (obj is FrameworkTemplate template)
            {
                template.Xml = el.Elements().First();
                template.Component = ctx.Component;
                template.Ancestors = ancestors;
                return obj;
            }
            var type = obj.GetType();
            var inner = ancestors.Prepend(obj).ToList();

            // An attribute that names no event, property or Owner.Prop setter is skipped without
            // notice, as are x: attributes other than x:Name. The phone's parser rejects an
            // unknown attribute with a XamlParseException.
            foreach (var attr in el.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attr.Name.LocalName;
                if (attr.Name.Namespace == X || name == "Name")
                {
                    if (name == "Name")
                    {
                        ctx.Scope[attr.Value] = obj;
                        if (obj is FrameworkElement named) named.Name = attr.Value;
                    }
                }
                else if (name.Contains('.'))
                    SetAttached(obj, XName.Get(name.Split('.')[0], attr.Name.NamespaceName == "" ? el.Name.NamespaceName : attr.Name.NamespaceName), name.Split('.')[1], attr.Value, ancestors);
                else if (type.GetEvent(name) is EventInfo evt)
                    evt.AddEventHandler(obj, Handler(ctx.Component, evt.EventHandlerType, attr.Value));
                else if (type.GetProperty(name) is PropertyInfo prop)
                    SetProperty(obj, prop, attr.Value, ancestors);
            }

            foreach (var child in el.Elements())
            {
                string local = child.Name.LocalName;
                if (local.Contains('.'))
                {
                    var parts = local.Split('.');
                    var prop = IsA(type, parts[0]) ? type.GetProperty(parts[1]) : null;
                    var values = child.Elements().Select(c => (c, Build(c, null, ctx, inner))).ToList();
                    if (prop == null)
                    {
                        foreach (var (_, value) in values) SetAttached(obj, XName.Get(parts[0], child.Name.NamespaceName), parts[1], value, ancestors);
                    }
                    else if (prop.GetValue(obj) is ResourceDictionary dict)
                    {
                        foreach (var (c, value) in values)
                            dict[(string)c.Attribute(XName.Get("Key", X)) ?? (string)c.Attribute(XName.Get("Name", X))] = value;
                    }
                    else if (prop.GetValue(obj) is IList list && !prop.CanWrite)
                    {
                        foreach (var (_, value) in values) list.Add(value);
                    }
                    else if (values.Count > 0)
                        prop.SetValue(obj, values[0].Item2);
                }
                else
                    AddContent(obj, Build(child, null, ctx, inner));
            }

            if (!el.HasElements && el.Value.Trim().Length > 0)
                AddContent(obj, el.Value.Trim());
            return obj;
        }

        static bool IsA(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.Name == name) return true;
            return type.GetInterfaces().Any(i => i.Name == name);
        }

        static void AddContent(object obj, object child)
        {
            var attr = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            // Children of a type with no content property are dropped here, while the phone's
            // parser reports an error for them.
            if (attr == null) return;
            var prop = obj.GetType().GetProperty(attr.Name);
            if (prop.GetValue(obj) is IList list && !(child is string && prop.PropertyType == typeof(string)))
                list.Add(child);
            else
                prop.SetValue(obj, Coerce(child, prop.PropertyType));
        }

        static Delegate Handler(object component, Type handlerType, string method)
        {
            var m = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new InvalidOperationException($"{component.GetType().Name} has no handler {method}");
            return Delegate.CreateDelegate(handlerType, component, m);
        }

        /// <summary>Owner.Prop on another type: the owner's static SetProp, if it has one.</summary>
        static void SetAttached(object obj, XName owner, string prop, object value, List<object> ancestors)
        {
            var setter = ResolveType(owner)?.GetMethod("Set" + prop, BindingFlags.Static | BindingFlags.Public);
            if (setter == null) return;
            var paramType = setter.GetParameters()[1].ParameterType;
            var converted = value is string s ? Convert(s, paramType, ancestors) : value;
            if (converted != null) setter.Invoke(null, new[] { obj, converted });
        }

        static void SetProperty(object obj, PropertyInfo prop, string text, List<object> ancestors)
        {
            if (text.StartsWith("{Binding"))
            {
                var binder = Binder.Parse(obj, prop, text, ancestors);
                var owner = obj as FrameworkElement ?? ancestors.OfType<FrameworkElement>().First();
                (owner.Bindings ??= new List<Binder>()).Add(binder);
                return;
            }
            var value = Convert(text, prop.PropertyType, ancestors);
            if (value != null && prop.CanWrite) prop.SetValue(obj, value);
        }

        /// <summary>A string from XAML as a value of the type, or null when it can't be one.</summary>
        static object Convert(string text, Type type, List<object> ancestors)
        {
            if (text.StartsWith("{StaticResource "))
                return Coerce(FindResource(text.Substring(16).TrimEnd('}').Trim(), ancestors), type);
            // Any other markup extension, such as {x:Null} or {TemplateBinding}, gives null, so
            // the property keeps its value. The phone's parser evaluates them.
            if (text.StartsWith("{")) return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (type == typeof(string) || type == typeof(object)) return text;
                if (type.IsEnum) return Enum.Parse(type, text, true);
                if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
                if (type == typeof(Brush)) return new SolidColorBrush(ParseColor(text));
                if (type == typeof(ImageSource)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
                if (type == typeof(InputScope))
                    return new InputScope { Names = { new InputScopeName { NameValue = (InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), text) } } };
                if (type.IsPrimitive) return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException) { }
            return null;
        }

        static Color ParseColor(string text)
        {
            if (text.StartsWith("#"))
            {
                var hex = text.Substring(1).PadLeft(8, 'F');
                var b = Enumerable.Range(0, 4).Select(i => System.Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                return Color.FromArgb(b[0], b[1], b[2], b[3]);
            }
            return (Color)(typeof(Colors).GetProperty(text) ?? throw new FormatException(text)).GetValue(null);
        }

        /// <summary>A value as the type that a property holds, where the phone converts it.</summary>
        internal static object Coerce(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return value.ToString();
            if (type == typeof(ImageSource) && (value is Uri || value is string))
                return new BitmapImage(value as Uri ?? new Uri((string)value, UriKind.RelativeOrAbsolute));
            if (value is string s) return Convert(s, type, new List<object>());
            return null;
        }

        /// <summary>StaticResource: the Resources of the enclosing elements, then the app's.</summary>
        internal static object FindResource(string key, IEnumerable<object> ancestors)
        {
            foreach (var fe in ancestors.OfType<FrameworkElement>())
                if (fe.Resources.Contains(key)) return fe.Resources[key];
            // A key found nowhere gives null and the property is left unset. The phone's parser
            // fails with a XamlParseException instead.
            return Application.Current?.Resources[key];
        }

        static Type ResolveType(XName name)
        {
            if (types.TryGetValue(name, out var type)) return type;
            string ns = name.NamespaceName;
            if (ns == Presentation)
                type = PresentationNamespaces.Select(n => FindType(n + "." + name.LocalName)).FirstOrDefault(t => t != null);
            else if (ns.StartsWith("clr-namespace:"))
                type = FindType(ns.Substring(14).Split(';')[0] + "." + name.LocalName);
            return types[name] = type;
        }

        static Type FindType(string fullName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (assembly.GetType(fullName) is Type t) return t;
            return null;
        }
    }

    /// <summary>
    /// One {Binding Path, Converter=...} on a property, evaluated against the element's inherited
    /// DataContext whenever that may have changed.
    /// </summary>
    class Binder
    {
        object target;
        PropertyInfo property;
        string path = "";
        IValueConverter converter;

        public static Binder Parse(object target, PropertyInfo property, string text, List<object> ancestors)
        {
            var binder = new Binder { target = target, property = property };
            var body = text.Substring(8, text.Length - 9).Trim();
            // Only a bare path, Path and Converter are read. Mode, ConverterParameter, ElementName
            // and the rest are ignored, so every binding flows one way from the DataContext,
            // unlike the phone's bindings, which can also write back.
            foreach (var part in SplitTopLevel(body))
            {
                var kv = part.Split(new[] { '=' }, 2);
                if (kv.Length == 1) binder.path = kv[0].Trim();
                else if (kv[0].Trim() == "Path") binder.path = kv[1].Trim();
                else if (kv[0].Trim() == "Converter")
                    binder.converter = XamlLoader.FindResource(kv[1].Trim().TrimStart('{').TrimEnd('}').Replace("StaticResource", "").Trim(), ancestors) as IValueConverter;
            }
            return binder;
        }

        static IEnumerable<string> SplitTopLevel(string text)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    if (i > start) yield return text.Substring(start, i - start).Trim();
                    start = i + 1;
                }
                else if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
            }
        }

        /// <summary>The value at a dotted property path, or null.</summary>
        public static object Read(object source, string path)
        {
            foreach (var step in path.Split('.').Where(s => s.Length > 0))
                source = source?.GetType().GetProperty(step)?.GetValue(source);
            return source;
        }

        /// <summary>
        /// Bindings are read again only through Refresh, when a DataContext is set or an element is
        /// adopted. The phone's bindings also follow the source's INotifyPropertyChanged events,
        /// and nothing here subscribes to them.
        /// </summary>
        void Apply(FrameworkElement owner)
        {
            var source = owner.DataContext;
            if (source == null) return;
            var value = Read(source, path);
            if (converter != null) value = converter.Convert(value, property.PropertyType, null, CultureInfo.CurrentCulture);
            value = XamlLoader.Coerce(value, property.PropertyType);
            // A null result leaves the old value in place, whereas the phone's binding would set
            // the target to null.
            if (value == null || Equals(value, property.GetValue(target))) return;
            property.SetValue(target, value);
        }

        /// <summary>Re-evaluates the bindings of an element and of everything below it.</summary>
        public static void Refresh(FrameworkElement element)
        {
            if (element.Bindings != null)
                foreach (var b in element.Bindings.ToList()) b.Apply(element);
            foreach (var child in element.AllChildren.OfType<FrameworkElement>().ToList())
                Refresh(child);
        }
    }
}
