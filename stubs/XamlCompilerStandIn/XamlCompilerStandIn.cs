// Stands in for the WinUI XAML compiler (XamlCompiler.exe) on hosts where it can't run: it needs
// Windows' native metadata API. Directory.Build.targets hands each UseWinUI project's .xaml files
// to this generator as AdditionalFiles on a non-Windows host. For each x:Class it writes the half of
// the partial class that the code-behind calls, as the real compiler's output does:
// - a field per x:Name (x:FieldModifier honoured, else private), typed from its element;
// - InitializeComponent(): loads the markup with Application.LoadComponent, sets each field from the
//   loaded tree (FindName, then the resources) and attaches each handler the markup names on the
//   root or on a named element;
// - for the Application, Main that starts the app (unless DISABLE_XAML_GENERATED_MAIN is defined).
// A member the class's own code already defines is not written. No x:Bind code, Connect or
// IComponentConnector is generated; elements inside templates get no field and no handler.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace XamlCompilerStandIn
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlCompilerStandInGenerator : IIncrementalGenerator
    {
        const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        const string Xaml = "global::Microsoft.UI.Xaml.";

        static readonly string[] DefaultNamespaces =
        {
            "Microsoft.UI.Xaml.Controls", "Microsoft.UI.Xaml.Controls.Primitives", "Microsoft.UI.Xaml.Shapes",
            "Microsoft.UI.Xaml.Documents", "Microsoft.UI.Xaml.Media", "Microsoft.UI.Xaml.Media.Imaging",
            "Microsoft.UI.Xaml.Media.Animation", "Microsoft.UI.Xaml",
        };

        static readonly DiagnosticDescriptor NotPartial = new DiagnosticDescriptor("XSI001", "x:Class is not partial",
            "Class '{0}' of {1} is not partial, so the XAML compiler stand-in adds nothing to it (it lacks: {2})",
            "XamlCompilerStandIn", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor Unreadable = new DiagnosticDescriptor("XSI002", "XAML not read",
            "{0} could not be read: {1}", "XamlCompilerStandIn", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor Duplicate = new DiagnosticDescriptor("XSI003", "x:Class given twice",
            "x:Class '{0}' of {1} is already given by {2}; this file is left out", "XamlCompilerStandIn", DiagnosticSeverity.Warning, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((f, ct) => (f.Path, Text: f.GetText(ct)?.ToString()))
                .Collect();
            var props = context.AnalyzerConfigOptionsProvider.Select((o, _) =>
            {
                o.GlobalOptions.TryGetValue("build_property.ProjectDir", out var dir);
                o.GlobalOptions.TryGetValue("build_property.OutputType", out var type);
                return (Dir: dir ?? "", Exe: type != null && type.EndsWith("exe", StringComparison.OrdinalIgnoreCase));
            });
            context.RegisterSourceOutput(files.Combine(props).Combine(context.CompilationProvider), (spc, input) =>
            {
                var seen = new Dictionary<string, string>();
                foreach (var file in input.Left.Left.OrderBy(f => f.Path, StringComparer.Ordinal))
                    Generate(spc, file.Path, file.Text, input.Left.Right.Dir, input.Left.Right.Exe, input.Right, seen);
            });
        }

        sealed class Named
        {
            public string Name, Key, Type, Modifier;
            public bool IsRoot;
            public List<(string Event, string Handler)> Events = new List<(string, string)>();
        }

        static void Generate(SourceProductionContext spc, string path, string text, string projectDir, bool exe,
            Compilation comp, Dictionary<string, string> seen)
        {
            var location = Location.Create(path, default, default);
            XElement root;
            try { root = XDocument.Parse(text ?? "").Root; }
            catch (Exception ex) { spc.ReportDiagnostic(Diagnostic.Create(Unreadable, location, path, ex.Message)); return; }
            var xClass = (string)root?.Attribute(XName.Get("Class", XamlNs));
            if (string.IsNullOrWhiteSpace(xClass)) return;
            xClass = xClass.Trim();
            if (seen.TryGetValue(xClass, out var first))
            {
                spc.ReportDiagnostic(Diagnostic.Create(Duplicate, location, xClass, path, first));
                return;
            }
            seen[xClass] = path;

            var own = comp.GetTypeByMetadataName(xClass);
            if (own != null && !own.Locations.Any(l => l.IsInSource)) own = null;
            var (rootType, rootSym) = Resolve(root, comp);
            var ownBase = own?.BaseType?.SpecialType == SpecialType.System_Object ? null : own?.BaseType;
            var baseSym = ownBase ?? rootSym;
            bool Defines(string member) => own != null && !own.GetMembers(member).IsEmpty;

            // Named elements (the root too) and the handlers the markup names on them.
            var named = new List<Named>();
            var rootEntry = new Named { IsRoot = true, Type = rootType };
            Collect(root, rootSym, rootEntry);
            if (rootEntry.Name != null) named.Add(rootEntry);
            Walk(root, named, comp);
            if (own == null) // no code-behind: no handler can exist
                foreach (var n in named.Concat(new[] { rootEntry })) n.Events.Clear();

            bool isApp = Inherits(baseSym, "Microsoft.UI.Xaml.Application") || (baseSym == null && root.Name.LocalName == "Application");
            bool wantInit = !Defines("InitializeComponent");
            bool wantMain = isApp && exe && !comp.GetSymbolsWithName("Main", SymbolFilter.Member)
                .OfType<IMethodSymbol>().Any(m => m.IsStatic);
            var fields = named.Where(n => !Defines(n.Name)).ToList();
            if (!wantInit && !wantMain && fields.Count == 0) return;

            if (own != null && own.DeclaringSyntaxReferences.Any(r =>
                    r.GetSyntax() is TypeDeclarationSyntax t && !t.Modifiers.Any(SyntaxKind.PartialKeyword)))
            {
                var lacks = (wantInit ? new[] { "InitializeComponent" } : new string[0])
                    .Concat(fields.Select(f => f.Name)).Concat(wantMain ? new[] { "Main" } : new string[0]);
                spc.ReportDiagnostic(Diagnostic.Create(NotPartial, location, xClass, path, string.Join(", ", lacks)));
                return;
            }

            int dot = xClass.LastIndexOf('.');
            string ns = dot < 0 ? null : xClass.Substring(0, dot), name = xClass.Substring(dot + 1);
            string rel = path.Replace('\\', '/'), dir = projectDir.Replace('\\', '/').TrimEnd('/') + "/";
            if (dir.Length > 1 && rel.StartsWith(dir, StringComparison.OrdinalIgnoreCase)) rel = rel.Substring(dir.Length);
            string uri = exe ? "ms-appx:///" + rel : "ms-appx:///" + comp.AssemblyName + "/" + rel;

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated/>");
            sb.AppendLine("// Written by the XAML compiler stand-in (stubs/XamlCompilerStandIn) from " + rel + ".");
            string indent = "";
            if (ns != null) { sb.AppendLine("namespace " + ns).AppendLine("{"); indent = "    "; }
            // A base type only where the class's own code names none (partial classes may omit it).
            sb.AppendLine(indent + "partial class " + name + (ownBase != null ? "" : " : " + rootType));
            sb.AppendLine(indent + "{");
            string i2 = indent + "    ", i3 = i2 + "    ";
            foreach (var f in fields)
                sb.AppendLine(i2 + f.Modifier + " " + f.Type + " " + f.Name + ";");

            if (wantInit)
            {
                if (!Defines("_contentLoaded")) sb.AppendLine(i2 + "private bool _contentLoaded;");
                sb.AppendLine(i2 + "public void InitializeComponent()").AppendLine(i2 + "{");
                sb.AppendLine(i3 + "if (_contentLoaded) return;").AppendLine(i3 + "_contentLoaded = true;");
                sb.AppendLine(i3 + Xaml + "Application.LoadComponent(this, new global::System.Uri(\"" + uri + "\"), "
                    + Xaml + "Controls.Primitives.ComponentResourceLocation." + (exe ? "Application" : "Nested") + ");");
                string find = Inherits(baseSym, "Microsoft.UI.Xaml.FrameworkElement") ? "FindIn(this, n, k)"
                    : Inherits(baseSym, "Microsoft.UI.Xaml.Window") ? "FindIn(this.Content as " + Xaml + "FrameworkElement, n, k)"
                    : Inherits(baseSym, "Microsoft.UI.Xaml.Application") ? "(this.Resources.TryGetValue(k, out var r) ? r : null)"
                    : Inherits(baseSym, "Microsoft.UI.Xaml.ResourceDictionary") ? "(this.TryGetValue(k, out var r) ? r : null)"
                    : "null";
                foreach (var n in named)
                {
                    var existing = own?.GetMembers(n.Name).FirstOrDefault() as IFieldSymbol;
                    bool setField = !Defines(n.Name) || (existing != null && !existing.IsReadOnly && !existing.IsConst && existing.Type.IsReferenceType);
                    string type = Defines(n.Name) && setField ? existing.Type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) : n.Type;
                    if (!setField && n.Events.Count == 0) continue;
                    if (n.IsRoot)
                    {
                        if (setField) sb.AppendLine(i3 + "this." + n.Name + " = this;");
                        continue;
                    }
                    sb.Append(i3 + "{ var e = __Find(\"" + n.Name + "\", \"" + n.Key + "\") as " + type + "; ");
                    if (setField) sb.Append("this." + n.Name + " = e; ");
                    if (n.Events.Count > 0)
                        sb.Append("if (e != null) { " + string.Concat(n.Events.Select(ev => "e." + ev.Event + " += this." + ev.Handler + "; ")) + "} ");
                    sb.AppendLine("}");
                }
                foreach (var ev in rootEntry.Events)
                    sb.AppendLine(i3 + "this." + ev.Event + " += this." + ev.Handler + ";");
                if (named.Any(n => !n.IsRoot))
                {
                    sb.AppendLine(i3 + "object __Find(string n, string k) => " + find + ";");
                    if (find.StartsWith("FindIn"))
                        sb.AppendLine(i3 + "static object FindIn(" + Xaml + "FrameworkElement c, string n, string k) => c == null ? null : "
                            + "c.FindName(n) ?? (c.Resources.TryGetValue(k, out var r) ? r : null);");
                }
                sb.AppendLine(i2 + "}");
            }

            if (wantMain)
            {
                sb.AppendLine("#if !DISABLE_XAML_GENERATED_MAIN");
                sb.AppendLine(i2 + "[global::System.STAThread]").AppendLine(i2 + "static void Main(string[] args)").AppendLine(i2 + "{");
                sb.AppendLine(i3 + "global::WinRT.ComWrappersSupport.InitializeComWrappers();");
                sb.AppendLine(i3 + Xaml + "Application.Start(p =>").AppendLine(i3 + "{");
                sb.AppendLine(i3 + "    var context = new global::Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext("
                    + "global::Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());");
                sb.AppendLine(i3 + "    global::System.Threading.SynchronizationContext.SetSynchronizationContext(context);");
                sb.AppendLine(i3 + "    new " + name + "();").AppendLine(i3 + "});");
                sb.AppendLine(i2 + "}").AppendLine("#endif");
            }
            sb.AppendLine(indent + "}");
            if (ns != null) sb.AppendLine("}");
            spc.AddSource(xClass.Replace('+', '.') + ".xaml.g.cs", sb.ToString());
        }

        // Object elements below the root; templates are their own name scope and are skipped.
        static void Walk(XElement parent, List<Named> named, Compilation comp)
        {
            foreach (var e in parent.Elements())
            {
                if (e.Name.LocalName.Contains('.')) { Walk(e, named, comp); continue; } // property element
                var (type, sym) = Resolve(e, comp);
                if (type == null) continue; // x:, design-time or unknown namespace
                if (Inherits(sym, "Microsoft.UI.Xaml.FrameworkTemplate") || (sym == null && e.Name.LocalName.EndsWith("Template"))) continue;
                var entry = new Named { Type = type };
                Collect(e, sym, entry);
                if (entry.Name != null && !named.Any(n => n.Name == entry.Name)) named.Add(entry);
                Walk(e, named, comp);
            }
        }

        // Reads the element's name, field modifier and the handlers it names on its events.
        static void Collect(XElement e, INamedTypeSymbol sym, Named entry)
        {
            entry.Name = (string)e.Attribute(XName.Get("Name", XamlNs));
            if (entry.Name == null && Inherits(sym, "Microsoft.UI.Xaml.FrameworkElement")) entry.Name = (string)e.Attribute("Name");
            entry.Key = ((string)e.Attribute(XName.Get("Key", XamlNs)) ?? entry.Name)?.Replace("\\", "\\\\").Replace("\"", "\\\"");
            var modifier = ((string)e.Attribute(XName.Get("FieldModifier", XamlNs)) ?? "private").Trim().ToLowerInvariant();
            entry.Modifier = modifier == "notpublic" ? "internal" : modifier;
            if (sym == null) return;
            foreach (var a in e.Attributes())
            {
                if (a.Name.NamespaceName != "" || a.Name.LocalName.Contains('.') || a.Value.TrimStart().StartsWith("{")) continue;
                for (var t = sym; t != null; t = t.BaseType)
                    if (t.GetMembers(a.Name.LocalName).OfType<IEventSymbol>().Any())
                    {
                        entry.Events.Add((a.Name.LocalName, a.Value.Trim()));
                        break;
                    }
            }
        }

        // The CLR type an element names: the default namespace is looked up in WinUI's namespaces,
        // using:/clr-namespace: name the namespace. Unresolved types keep their written name.
        static (string Type, INamedTypeSymbol Sym) Resolve(XElement e, Compilation comp)
        {
            string xmlns = e.Name.NamespaceName, local = e.Name.LocalName;
            string[] candidates = xmlns == PresentationNs ? DefaultNamespaces
                : xmlns.StartsWith("using:") ? new[] { xmlns.Substring(6).Trim() }
                : xmlns.StartsWith("clr-namespace:") ? new[] { xmlns.Substring(14).Split(';')[0].Trim() }
                : null;
            if (candidates == null) return (null, null);
            foreach (var c in candidates)
            {
                var sym = comp.GetTypeByMetadataName(c + "." + local);
                if (sym != null) return (sym.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat), sym);
            }
            return ("global::" + candidates[0] + "." + local, null);
        }

        static bool Inherits(ITypeSymbol sym, string fullName)
        {
            for (var t = sym; t != null; t = t.BaseType)
                if (t.ToDisplayString() == fullName) return true;
            return false;
        }
    }
}
