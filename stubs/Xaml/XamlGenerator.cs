// Stand-in for the Windows Phone XAML build step: generates the .g.cs partial classes (named-element fields + InitializeComponent) from x:Class XAML files.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace PhoneStubs.Xaml
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string FrameworkElementName = "System.Windows.FrameworkElement";
        private const string FallbackType = "global::System.Windows.FrameworkElement";

        private static readonly string[] PresentationNamespaces =
        {
            "http://schemas.microsoft.com/winfx/2006/xaml/presentation",
            "http://schemas.microsoft.com/client/2007",
        };

        private static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows.Controls.",
            "System.Windows.",
            "System.Windows.Controls.Primitives.",
            "System.Windows.Media.",
            "System.Windows.Media.Animation.",
            "System.Windows.Media.Imaging.",
            "System.Windows.Shapes.",
            "System.Windows.Documents.",
            "System.Windows.Input.",
            "System.Windows.Data.",
            "System.Windows.Navigation.",
        };

        private static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor(
            "XAML001", "Unknown XAML element type",
            "XAML element '{0}' (xmlns '{1}') does not resolve to a type; {2}",
            "XamlStandIn", DiagnosticSeverity.Warning, isEnabledByDefault: true);

        private static readonly DiagnosticDescriptor MalformedXaml = new DiagnosticDescriptor(
            "XAML002", "Malformed XAML",
            "XAML file '{0}' could not be parsed: {1}",
            "XamlStandIn", DiagnosticSeverity.Warning, isEnabledByDefault: true);

        private static readonly DiagnosticDescriptor DuplicateName = new DiagnosticDescriptor(
            "XAML003", "Duplicate x:Name",
            "x:Name '{0}' is used more than once in '{1}'; only the first gets a field",
            "XamlStandIn", DiagnosticSeverity.Warning, isEnabledByDefault: true);

        private static readonly DiagnosticDescriptor DuplicateClass = new DiagnosticDescriptor(
            "XAML004", "Duplicate x:Class",
            "x:Class '{0}' in '{1}' is already generated from '{2}'; this file is skipped",
            "XamlStandIn", DiagnosticSeverity.Warning, isEnabledByDefault: true);

        private static readonly DiagnosticDescriptor InvalidName = new DiagnosticDescriptor(
            "XAML005", "Invalid x:Class or x:Name",
            "'{0}' in '{1}' is not a valid C# identifier; it is skipped",
            "XamlStandIn", DiagnosticSeverity.Warning, isEnabledByDefault: true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var props = context.AnalyzerConfigOptionsProvider.Select((p, _) =>
            {
                p.GlobalOptions.TryGetValue("build_property.ProjectDir", out var projectDir);
                p.GlobalOptions.TryGetValue("build_property.AssemblyName", out var assemblyName);
                return new BuildProps(projectDir ?? "", assemblyName ?? "");
            });

            var parsed = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((t, ct) => new XamlText(t.Path, t.GetText(ct)?.ToString()))
                .Combine(props)
                .Select((pair, ct) => Parse(pair.Left, pair.Right, ct));

            var all = parsed.Collect().Combine(context.CompilationProvider).Combine(props);

            context.RegisterSourceOutput(all, (spc, input) =>
                Emit(spc, input.Left.Left, input.Left.Right, input.Right));
        }

        // ---------------------------------------------------------------- parsing

        private static XamlModel Parse(XamlText file, BuildProps props, CancellationToken ct)
        {
            var relPath = RelativePath(file.Path, props.ProjectDir);
            var diags = new List<DiagInfo>();

            if (file.Text == null)
            {
                diags.Add(new DiagInfo(MalformedXaml.Id, file.Path, 0, 0, relPath, "file could not be read", ""));
                return XamlModel.Failed(file.Path, relPath, diags);
            }

            XDocument doc;
            try
            {
                doc = XDocument.Parse(file.Text, LoadOptions.SetLineInfo);
            }
            catch (XmlException ex)
            {
                diags.Add(new DiagInfo(MalformedXaml.Id, file.Path, Math.Max(0, ex.LineNumber - 1), Math.Max(0, ex.LinePosition - 1), relPath, ex.Message, ""));
                return XamlModel.Failed(file.Path, relPath, diags);
            }
            catch (Exception ex)
            {
                diags.Add(new DiagInfo(MalformedXaml.Id, file.Path, 0, 0, relPath, ex.Message, ""));
                return XamlModel.Failed(file.Path, relPath, diags);
            }

            var root = doc.Root;
            var xClass = root?.Attribute(XName.Get("Class", XamlNs))?.Value?.Trim();
            if (string.IsNullOrEmpty(xClass))
                return XamlModel.Failed(file.Path, relPath, diags); // not a code-behind XAML file; nothing to generate

            var named = new List<NamedElement>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            Walk(root, file.Path, relPath, named, seen, diags, ct);

            return new XamlModel(
                file.Path, relPath, xClass,
                TypeRefOf(root),
                new EquatableArray<NamedElement>(named.ToArray()),
                new EquatableArray<DiagInfo>(diags.ToArray()));
        }

        private static void Walk(XElement e, string path, string relPath, List<NamedElement> named,
            HashSet<string> seen, List<DiagInfo> diags, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var ns = e.Name.NamespaceName;
            var local = e.Name.LocalName;
            if (ns == XamlNs)
                return; // x:Code, x:String, x:Array ... nothing we generate fields for

            bool isPropertyElement = local.IndexOf('.') >= 0;
            if (!isPropertyElement)
            {
                var name = e.Attribute(XName.Get("Name", XamlNs))?.Value?.Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    if (!seen.Add(name))
                    {
                        var li = (IXmlLineInfo)e;
                        diags.Add(new DiagInfo(DuplicateName.Id, path, Line(li), Col(li), name, relPath, ""));
                    }
                    else
                    {
                        var modifier = e.Attribute(XName.Get("FieldModifier", XamlNs))?.Value?.Trim();
                        named.Add(new NamedElement(name, NormalizeModifier(modifier), TypeRefOf(e)));
                    }
                }

                // DataTemplate, ItemsPanelTemplate, ControlTemplate, ...: their own namescope.
                if (local.EndsWith("Template", StringComparison.Ordinal) && e.Parent != null)
                    return;
            }

            foreach (var child in e.Elements())
                Walk(child, path, relPath, named, seen, diags, ct);
        }

        private static string NormalizeModifier(string modifier)
        {
            switch ((modifier ?? "").ToLowerInvariant())
            {
                case "public": return "public";
                case "private": return "private";
                case "protected": return "protected";
                case "notpublic":
                case "internal":
                case "friend":
                default: return "internal";
            }
        }

        private static TypeRef TypeRefOf(XElement e)
        {
            var li = (IXmlLineInfo)e;
            return new TypeRef(e.Name.NamespaceName, e.Name.LocalName, Line(li), Col(li));
        }

        private static int Line(IXmlLineInfo li) => li.HasLineInfo() ? li.LineNumber - 1 : 0;
        private static int Col(IXmlLineInfo li) => li.HasLineInfo() ? Math.Max(0, li.LinePosition - 1) : 0;

        private static string RelativePath(string path, string projectDir)
        {
            var p = path.Replace('\\', '/');
            var dir = (projectDir ?? "").Replace('\\', '/');
            if (dir.Length > 0)
            {
                if (!dir.EndsWith("/", StringComparison.Ordinal)) dir += "/";
                if (p.StartsWith(dir, StringComparison.Ordinal) || p.StartsWith(dir, StringComparison.OrdinalIgnoreCase))
                    return p.Substring(dir.Length);
            }
            var slash = p.LastIndexOf('/');
            return slash >= 0 ? p.Substring(slash + 1) : p;
        }

        // ---------------------------------------------------------------- emitting

        private static void Emit(SourceProductionContext spc, ImmutableArray<XamlModel> models, Compilation compilation, BuildProps props)
        {
            var assemblyName = !string.IsNullOrEmpty(props.AssemblyName) ? props.AssemblyName : compilation.AssemblyName ?? "";
            var classes = new Dictionary<string, string>(StringComparer.Ordinal);
            var hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var frameworkElement = compilation.GetTypeByMetadataName(FrameworkElementName);

            foreach (var model in models.OrderBy(m => m.RelPath, StringComparer.Ordinal).ThenBy(m => m.Path, StringComparer.Ordinal))
            {
                spc.CancellationToken.ThrowIfCancellationRequested();

                foreach (var d in model.Diagnostics)
                    spc.ReportDiagnostic(d.ToDiagnostic());

                if (model.XClass == null)
                    continue;

                if (classes.TryGetValue(model.XClass, out var firstPath))
                {
                    spc.ReportDiagnostic(Diagnostic.Create(DuplicateClass, FileLocation(model.Path, model.Root.Line, model.Root.Column), model.XClass, model.RelPath, firstPath));
                    continue;
                }

                var dot = model.XClass.LastIndexOf('.');
                var ns = dot >= 0 ? model.XClass.Substring(0, dot) : null;
                var className = dot >= 0 ? model.XClass.Substring(dot + 1) : model.XClass;
                if (!SyntaxFacts.IsValidIdentifier(className) || (ns != null && ns.Split('.').Any(part => !SyntaxFacts.IsValidIdentifier(part))))
                {
                    spc.ReportDiagnostic(Diagnostic.Create(InvalidName, FileLocation(model.Path, model.Root.Line, model.Root.Column), model.XClass, model.RelPath));
                    continue;
                }
                classes[model.XClass] = model.RelPath;

                // Root type: when it does not resolve, leave the base list to the code-behind.
                var rootType = Resolve(compilation, model.Root);
                if (rootType == null)
                    spc.ReportDiagnostic(Diagnostic.Create(UnknownType, FileLocation(model.Path, model.Root.Line, model.Root.Column),
                        model.Root.LocalName, model.Root.XmlNamespace, "the generated partial class declares no base class"));

                bool isFrameworkElement = rootType == null || InheritsFrom(rootType, frameworkElement);

                var sb = new StringBuilder();
                sb.AppendLine("// <auto-generated/>");
                sb.AppendLine("// Generated by the stand-in for the Windows Phone XAML build step from " + model.RelPath + ".");
                sb.AppendLine("#nullable disable");
                sb.AppendLine();

                var indent = "";
                if (ns != null)
                {
                    sb.Append("namespace ").AppendLine(string.Join(".", ns.Split('.').Select(Escape)));
                    sb.AppendLine("{");
                    indent = "    ";
                }

                sb.Append(indent).Append("partial class ").Append(Escape(className));
                if (rootType != null)
                    sb.Append(" : ").Append(rootType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat));
                sb.AppendLine();
                sb.Append(indent).AppendLine("{");

                var fields = new List<KeyValuePair<string, string>>(); // (name, type)
                foreach (var n in model.Named)
                {
                    if (!SyntaxFacts.IsValidIdentifier(n.Name))
                    {
                        spc.ReportDiagnostic(Diagnostic.Create(InvalidName, FileLocation(model.Path, n.Type.Line, n.Type.Column), n.Name, model.RelPath));
                        continue;
                    }
                    var t = Resolve(compilation, n.Type);
                    string typeName;
                    if (t == null)
                    {
                        spc.ReportDiagnostic(Diagnostic.Create(UnknownType, FileLocation(model.Path, n.Type.Line, n.Type.Column),
                            n.Type.LocalName, n.Type.XmlNamespace, "field '" + n.Name + "' is typed " + FallbackType));
                        typeName = FallbackType;
                    }
                    else
                    {
                        typeName = t.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                    }
                    sb.Append(indent).Append("    ").Append(n.Modifier).Append(' ').Append(typeName).Append(' ').Append(Escape(n.Name)).AppendLine(";");
                    fields.Add(new KeyValuePair<string, string>(n.Name, typeName));
                }
                if (fields.Count > 0)
                    sb.AppendLine();

                sb.Append(indent).AppendLine("    private bool _contentLoaded;");
                sb.AppendLine();
                sb.Append(indent).AppendLine("    [global::System.Diagnostics.DebuggerNonUserCode]");
                sb.Append(indent).AppendLine("    public void InitializeComponent()");
                sb.Append(indent).AppendLine("    {");
                sb.Append(indent).AppendLine("        if (_contentLoaded) return;");
                sb.Append(indent).AppendLine("        _contentLoaded = true;");
                var uri = "/" + assemblyName + ";component/" + model.RelPath;
                sb.Append(indent).Append("        global::System.Windows.Application.LoadComponent(this, new global::System.Uri(")
                  .Append(Literal(uri)).AppendLine(", global::System.UriKind.Relative));");
                if (isFrameworkElement)
                {
                    foreach (var f in fields)
                        sb.Append(indent).Append("        this.").Append(Escape(f.Key)).Append(" = ((").Append(f.Value)
                          .Append(")(this.FindName(").Append(Literal(f.Key)).AppendLine(")));");
                }
                sb.Append(indent).AppendLine("    }");
                sb.Append(indent).AppendLine("}");
                if (ns != null)
                    sb.AppendLine("}");

                spc.AddSource(HintName(model.RelPath, hints), SourceText.From(sb.ToString(), Encoding.UTF8));
            }
        }

        private static INamedTypeSymbol Resolve(Compilation compilation, TypeRef r)
        {
            var local = r.LocalName;
            if (string.IsNullOrEmpty(local))
                return null;

            if (Array.IndexOf(PresentationNamespaces, r.XmlNamespace) >= 0)
            {
                foreach (var prefix in PresentationClrNamespaces)
                {
                    var t = compilation.GetTypeByMetadataName(prefix + local);
                    if (t != null) return t;
                }
                return null;
            }

            string clrNs = null;
            if (r.XmlNamespace.StartsWith("clr-namespace:", StringComparison.Ordinal))
                clrNs = r.XmlNamespace.Substring("clr-namespace:".Length);
            else if (r.XmlNamespace.StartsWith("using:", StringComparison.Ordinal))
                clrNs = r.XmlNamespace.Substring("using:".Length);
            if (clrNs == null)
                return null;

            var semi = clrNs.IndexOf(';');
            if (semi >= 0) clrNs = clrNs.Substring(0, semi);
            clrNs = clrNs.Trim();
            return compilation.GetTypeByMetadataName(clrNs.Length == 0 ? local : clrNs + "." + local);
        }

        private static bool InheritsFrom(INamedTypeSymbol type, INamedTypeSymbol baseType)
        {
            if (baseType == null)
            {
                // No FrameworkElement in the references: fall back to the name.
                for (var t = type; t != null; t = t.BaseType)
                    if (t.ToDisplayString() == FrameworkElementName) return true;
                return false;
            }
            for (var t = type; t != null; t = t.BaseType)
                if (SymbolEqualityComparer.Default.Equals(t, baseType)) return true;
            return false;
        }

        private static string Escape(string identifier) =>
            SyntaxFacts.GetKeywordKind(identifier) != SyntaxKind.None ? "@" + identifier : identifier;

        private static string Literal(string s) =>
            SymbolDisplay.FormatLiteral(s, quote: true);

        private static string HintName(string relPath, HashSet<string> used)
        {
            var sb = new StringBuilder();
            foreach (var c in relPath)
                sb.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
            var baseName = sb.Length > 0 ? sb.ToString() : "xaml";
            var name = baseName + ".g.cs";
            for (int i = 2; !used.Add(name); i++)
                name = baseName + "." + i + ".g.cs";
            return name;
        }

        private static Location FileLocation(string path, int line, int column)
        {
            var pos = new LinePosition(Math.Max(0, line), Math.Max(0, column));
            return Location.Create(path, default(TextSpan), new LinePositionSpan(pos, pos));
        }

        // ---------------------------------------------------------------- models (value-equal, for incremental caching)

        private sealed class XamlText : IEquatable<XamlText>
        {
            public XamlText(string path, string text) { Path = path; Text = text; }
            public string Path { get; }
            public string Text { get; }
            public bool Equals(XamlText o) => o != null && o.Path == Path && o.Text == Text;
            public override bool Equals(object obj) => Equals(obj as XamlText);
            public override int GetHashCode() => (Path?.GetHashCode() ?? 0) * 31 + (Text?.GetHashCode() ?? 0);
        }

        private sealed class BuildProps : IEquatable<BuildProps>
        {
            public BuildProps(string projectDir, string assemblyName) { ProjectDir = projectDir; AssemblyName = assemblyName; }
            public string ProjectDir { get; }
            public string AssemblyName { get; }
            public bool Equals(BuildProps o) => o != null && o.ProjectDir == ProjectDir && o.AssemblyName == AssemblyName;
            public override bool Equals(object obj) => Equals(obj as BuildProps);
            public override int GetHashCode() => (ProjectDir?.GetHashCode() ?? 0) * 31 + (AssemblyName?.GetHashCode() ?? 0);
        }

        private sealed class TypeRef : IEquatable<TypeRef>
        {
            public TypeRef(string xmlNamespace, string localName, int line, int column)
            { XmlNamespace = xmlNamespace; LocalName = localName; Line = line; Column = column; }
            public string XmlNamespace { get; }
            public string LocalName { get; }
            public int Line { get; }
            public int Column { get; }
            public bool Equals(TypeRef o) => o != null && o.XmlNamespace == XmlNamespace && o.LocalName == LocalName && o.Line == Line && o.Column == Column;
            public override bool Equals(object obj) => Equals(obj as TypeRef);
            public override int GetHashCode() => ((XmlNamespace?.GetHashCode() ?? 0) * 31 + (LocalName?.GetHashCode() ?? 0)) * 31 + Line * 7 + Column;
        }

        private sealed class NamedElement : IEquatable<NamedElement>
        {
            public NamedElement(string name, string modifier, TypeRef type) { Name = name; Modifier = modifier; Type = type; }
            public string Name { get; }
            public string Modifier { get; }
            public TypeRef Type { get; }
            public bool Equals(NamedElement o) => o != null && o.Name == Name && o.Modifier == Modifier && Equals(o.Type, Type);
            public override bool Equals(object obj) => Equals(obj as NamedElement);
            public override int GetHashCode() => (Name?.GetHashCode() ?? 0) * 31 + (Type?.GetHashCode() ?? 0);
        }

        private sealed class DiagInfo : IEquatable<DiagInfo>
        {
            public DiagInfo(string id, string path, int line, int column, string arg0, string arg1, string arg2)
            { Id = id; Path = path; Line = line; Column = column; Arg0 = arg0; Arg1 = arg1; Arg2 = arg2; }
            public string Id { get; }
            public string Path { get; }
            public int Line { get; }
            public int Column { get; }
            public string Arg0 { get; }
            public string Arg1 { get; }
            public string Arg2 { get; }

            public Diagnostic ToDiagnostic()
            {
                DiagnosticDescriptor d;
                switch (Id)
                {
                    case "XAML002": d = MalformedXaml; break;
                    case "XAML003": d = DuplicateName; break;
                    default: d = UnknownType; break;
                }
                return Diagnostic.Create(d, FileLocation(Path, Line, Column), Arg0, Arg1, Arg2);
            }

            public bool Equals(DiagInfo o) => o != null && o.Id == Id && o.Path == Path && o.Line == Line && o.Column == Column
                && o.Arg0 == Arg0 && o.Arg1 == Arg1 && o.Arg2 == Arg2;
            public override bool Equals(object obj) => Equals(obj as DiagInfo);
            public override int GetHashCode() => ((Id?.GetHashCode() ?? 0) * 31 + (Path?.GetHashCode() ?? 0)) * 31 + Line * 7 + Column;
        }

        private sealed class XamlModel : IEquatable<XamlModel>
        {
            public XamlModel(string path, string relPath, string xClass, TypeRef root,
                EquatableArray<NamedElement> named, EquatableArray<DiagInfo> diagnostics)
            { Path = path; RelPath = relPath; XClass = xClass; Root = root; Named = named; Diagnostics = diagnostics; }

            public static XamlModel Failed(string path, string relPath, List<DiagInfo> diags) =>
                new XamlModel(path, relPath, null, null, new EquatableArray<NamedElement>(new NamedElement[0]), new EquatableArray<DiagInfo>(diags.ToArray()));

            public string Path { get; }
            public string RelPath { get; }
            public string XClass { get; }       // null: nothing to generate
            public TypeRef Root { get; }
            public EquatableArray<NamedElement> Named { get; }
            public EquatableArray<DiagInfo> Diagnostics { get; }

            public bool Equals(XamlModel o) => o != null && o.Path == Path && o.RelPath == RelPath && o.XClass == XClass
                && Equals(o.Root, Root) && o.Named.Equals(Named) && o.Diagnostics.Equals(Diagnostics);
            public override bool Equals(object obj) => Equals(obj as XamlModel);
            public override int GetHashCode() => ((Path?.GetHashCode() ?? 0) * 31 + (XClass?.GetHashCode() ?? 0)) * 31 + Named.GetHashCode();
        }

        private readonly struct EquatableArray<T> : IEquatable<EquatableArray<T>>, IEnumerable<T> where T : IEquatable<T>
        {
            private readonly T[] _items;
            public EquatableArray(T[] items) { _items = items ?? new T[0]; }
            private T[] Items => _items ?? new T[0];
            public bool Equals(EquatableArray<T> other)
            {
                var a = Items; var b = other.Items;
                if (a.Length != b.Length) return false;
                for (int i = 0; i < a.Length; i++)
                    if (!EqualityComparer<T>.Default.Equals(a[i], b[i])) return false;
                return true;
            }
            public override bool Equals(object obj) => obj is EquatableArray<T> o && Equals(o);
            public override int GetHashCode()
            {
                int h = 17;
                foreach (var x in Items) h = h * 31 + (x?.GetHashCode() ?? 0);
                return h;
            }
            public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => Items.GetEnumerator();
        }
    }
}
