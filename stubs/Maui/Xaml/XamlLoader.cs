// Stand-in for Microsoft.Maui.Controls.Xaml (headless, see README): runtime XAML loader that builds the tree by reflection.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

public static class Extensions
{
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
    {
        XamlLoader.Load(view, xaml);
        return view;
    }
}

public static class XamlResources
{
    static readonly Dictionary<string, string> texts = new(StringComparer.OrdinalIgnoreCase);
    static string Key(string path) => path.Replace('\\', '/').TrimStart('.', '/');
    public static void Register(string path, string xaml) { lock (texts) texts[Key(path)] = xaml; }
    public static string Get(string path) { lock (texts) return texts.TryGetValue(Key(path), out var t) ? t : null; }
}

public class XamlParseException : Exception
{
    public XamlParseException(string message, IXmlLineInfo info = null, Exception innerException = null)
        : base(info != null && info.HasLineInfo() ? $"Position {info.LineNumber}:{info.LinePosition}. {message}" : message, innerException) { }
}

sealed class XamlLoader
{
    const BindingFlags Static = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
    const string Maui = "http://schemas.microsoft.com/dotnet/2021/maui";
    static readonly Regex MarkupStart = new(@"^\{\s*[A-Za-z_]\w*(:[A-Za-z_]\w*)?(\s|,|\}|$)");
    static readonly Dictionary<string, Type> typeCache = new();
    static bool referencesLoaded;
    /// <summary>
    /// Named font sizes come from this fixed table and are used for any double target in
    /// FromString. MAUI asks the platform for these sizes, so the numbers here need not match a
    /// device.
    /// </summary>
    static readonly Dictionary<string, double> namedSizes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Default"] = 14, ["Micro"] = 10, ["Small"] = 14, ["Medium"] = 17, ["Large"] = 22, ["Body"] = 16, ["Header"] = 96,
        ["Title"] = 24, ["Subtitle"] = 16, ["Caption"] = 12,
    };
    static readonly Dictionary<string, Type> intrinsics = new()
    {
        ["String"] = typeof(string), ["Object"] = typeof(object), ["Boolean"] = typeof(bool), ["Int32"] = typeof(int), ["Double"] = typeof(double),
    };

    readonly object root;
    readonly INameScope scope;
    readonly XamlLoader outer;
    readonly List<object> chain;
    readonly Stack<Type> targets = new();
    readonly Dictionary<(object, string), object> fresh = new();

    static XamlLoader() => TypeConversion.Fallback ??= (value, type) =>
    {
        try { return value is string s ? new XamlLoader(null, null, null, new List<object>()).FromString(s.Trim(), type, null) : null; }
        catch (Exception) { return null; }
    };

    XamlLoader(object root, INameScope scope, XamlLoader outer, List<object> chain)
    {
        this.root = root; this.scope = scope; this.outer = outer; this.chain = chain;
    }

    public static void Load(object root, string xaml)
    {
        var doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
        var bo = root as BindableObject;
        var scope = bo == null ? null : NameScope.GetNameScope(bo);
        if (scope == null)
        {
            scope = new NameScope();
            if (bo != null) NameScope.SetNameScope(bo, scope);
        }
        new XamlLoader(root, scope, null, new List<object>()).Fill(root, doc.Root);
    }

    static Exception Error(string message, XObject at, Exception inner = null)
    {
        if (inner is TargetInvocationException { InnerException: not null } tie) inner = tie.InnerException;
        return inner is XamlParseException ? inner : new XamlParseException(inner == null ? message : $"{message}: {inner.Message}", at, inner);
    }

    object Create(XElement e)
    {
        try
        {
            if (e.Name.NamespaceName == XmlnsMap.X) return CreateIntrinsic(e);
            if (e.Name.NamespaceName == Maui && e.Name.LocalName is "Binding" or "AppThemeBinding")
                return Extension(e.Name.LocalName, e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName == "")
                    .Select(a => (a.Name.LocalName, Value(a.Value, e))).ToList(), e);
            var type = ResolveType(e.Name) ?? throw Error($"Type {e.Name.LocalName} not found in {e.Name.NamespaceName}", e);
            if (typeof(DataTemplate).IsAssignableFrom(type)) return CreateTemplate(type, e);
            if (typeof(Setter).IsAssignableFrom(type)) return CreateSetter(type, e);
            if (!e.HasElements && e.Value.Trim().Length > 0 && ContentProperty(type) == null && typeof(ResourceDictionary) != type
                && !e.Attributes().Any(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName != XmlnsMap.X))
                return FromString(e.Value.Trim(), type, e);
            var obj = Activator.CreateInstance(type);
            Fill(obj, e);
            return obj;
        }
        catch (Exception ex) { throw Error($"Cannot create {e.Name.LocalName}", e, ex); }
    }

    object CreateIntrinsic(XElement e)
    {
        var name = e.Name.LocalName;
        if (intrinsics.TryGetValue(name, out var t)) return FromString(e.Value.Trim(), t, e);
        if (name != "Array") throw Error($"Unknown x:{name}", e);
        var itemType = (Type)Value(e.Attribute("Type")?.Value ?? throw Error("x:Array needs Type", e), e);
        var items = e.Elements().Select(Create).ToList();
        var array = Array.CreateInstance(itemType, items.Count);
        for (var i = 0; i < items.Count; i++) array.SetValue(Convert(items[i], itemType, e), i);
        return array;
    }

    object CreateTemplate(Type type, XElement e)
    {
        var content = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains('.'));
        var snapshot = new List<object>(chain);
        Func<object> load = () => content == null ? null : LoadTemplate(content, snapshot);
        return Activator.CreateInstance(type, load);
    }

    object LoadTemplate(XElement content, List<object> snapshot)
    {
        var loader = new XamlLoader(root, new NameScope(), this, new List<object>(snapshot));
        var obj = loader.Create(content);
        if (obj is BindableObject bo) NameScope.SetNameScope(bo, loader.scope);
        return obj;
    }

    object CreateSetter(Type type, XElement e)
    {
        var setter = (Setter)Activator.CreateInstance(type);
        var bp = ResolveBindableProperty(e.Attribute("Property")?.Value ?? throw Error("Setter needs Property", e), e);
        setter.Property = bp;
        object value;
        if (e.Attribute("Value") is { } va) value = Value(va.Value, e);
        else
        {
            var child = e.Elements().SelectMany(c => c.Name.LocalName.EndsWith(".Value") ? c.Elements() : new[] { c }).FirstOrDefault();
            value = child != null ? Create(child) : e.Value.Trim();
        }
        setter.Value = value is BindingBase or DynamicResource or null ? value : Convert(value, bp.ReturnType, e);
        foreach (var a in e.Attributes().Where(a => a.Name.NamespaceName == "" && a.Name.LocalName is not ("Property" or "Value")))
            SetAttribute(setter, e, a);
        return setter;
    }

    void Fill(object obj, XElement e)
    {
        chain.Add(obj);
        var pushed = false;
        try
        {
            var source = obj is ResourceDictionary ? e.Attribute("Source") : null;
            if (source != null)
            {
                var path = source.Value;
                // A ResourceDictionary Source is looked up only among texts handed to
                // XamlResources.Register beforehand. The key is case-insensitive, with backslashes
                // turned into slashes and leading dots and slashes trimmed. MAUI resolves Source
                // to XAML built into the app's assembly; here an unregistered path throws.
                var text = XamlResources.Get(path) ?? throw Error($"ResourceDictionary Source {path} is not registered", source);
                var doc = XDocument.Parse(text, LoadOptions.SetLineInfo);
                new XamlLoader(obj, new NameScope(), this, new List<object>(chain)).Fill(obj, doc.Root);
            }
            if (e.Attribute(XName.Get("Name", XmlnsMap.X)) is { } name) RegisterName(obj, name.Value);
            foreach (var a in e.Attributes())
                if (!a.IsNamespaceDeclaration && a.Name.NamespaceName != XmlnsMap.X && a != source)
                    SetAttribute(obj, e, a);
            if (obj is Style style) { targets.Push(style.TargetType); pushed = true; }
            foreach (var node in e.Nodes())
            {
                if (node is XElement c)
                {
                    if (c.Name.LocalName.Contains('.')) SetPropertyElement(obj, c);
                    else AddContent(obj, c);
                }
                else if (node is XText t && !string.IsNullOrWhiteSpace(t.Value))
                {
                    var cp = ContentProperty(obj.GetType()) ?? throw Error($"{obj.GetType().Name} takes no text", node);
                    Assign(obj, FindMember(obj, null, cp, e), t.Value.Trim(), e);
                }
            }
        }
        finally
        {
            chain.RemoveAt(chain.Count - 1);
            if (pushed) targets.Pop();
        }
    }

    void RegisterName(object obj, string name)
    {
        if (obj is not Element && obj.GetType().GetProperty("Name") is { CanWrite: true } p && p.PropertyType == typeof(string)) p.SetValue(obj, name);
        // A name that is already in the scope is skipped, so the first object registered keeps it.
        // MAUI's NameScope.RegisterName throws on a duplicate name instead.
        if (scope.FindByName(name) == null) scope.RegisterName(name, obj);
        if (obj is Element el && string.IsNullOrEmpty(el.StyleId)) el.StyleId = name;
    }

    void AddContent(object obj, XElement c)
    {
        if (obj is ResourceDictionary rd) { AddResource(rd, Create(c), c); return; }
        var cp = ContentProperty(obj.GetType());
        if (cp != null) { Put(obj, FindMember(obj, null, cp, c), Create(c), c); return; }
        if (obj is IEnumerable) { AddTo(obj, Create(c), c); return; }
        throw Error($"{obj.GetType().Name} has no content property", c);
    }

    void SetPropertyElement(object obj, XElement c)
    {
        var dot = c.Name.LocalName.LastIndexOf('.');
        var owner = ResolveType(XName.Get(c.Name.LocalName[..dot], c.Name.NamespaceName)) ?? throw Error($"Type {c.Name.LocalName[..dot]} not found", c);
        var member = FindMember(obj, owner, c.Name.LocalName[(dot + 1)..], c);
        var attached = !owner.IsInstanceOfType(obj);
        if (attached) targets.Push(obj.GetType());
        try
        {
            var children = c.Elements().ToList();
            if (children.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(c.Value)) Assign(obj, member, c.Value.Trim(), c);
                return;
            }
            foreach (var child in children) Put(obj, member, Create(child), child);
        }
        finally { if (attached) targets.Pop(); }
    }

    void SetAttribute(object obj, XElement e, XAttribute a)
    {
        try
        {
            var name = a.Name.LocalName;
            var dot = name.LastIndexOf('.');
            Member member;
            if (dot > 0)
            {
                var ns = a.Name.NamespaceName == "" ? e.GetDefaultNamespace().NamespaceName : a.Name.NamespaceName;
                var owner = ResolveType(XName.Get(name[..dot], ns)) ?? throw Error($"Type {name[..dot]} not found", a);
                member = FindMember(obj, owner, name[(dot + 1)..], a);
            }
            else
            {
                if (obj.GetType().GetEvent(name) is { } ev) { Wire(obj, ev, a.Value, a); return; }
                member = FindMember(obj, null, name, a);
            }
            Assign(obj, member, Value(a.Value, e), e);
        }
        catch (Exception ex) { throw Error($"Cannot set {a.Name.LocalName}=\"{a.Value}\" on {obj.GetType().Name}", a, ex); }
    }

    void Wire(object obj, EventInfo ev, string method, XObject at)
    {
        for (var t = root.GetType(); t != null; t = t.BaseType)
            foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (mi.Name != method) continue;
                var d = Delegate.CreateDelegate(ev.EventHandlerType, root, mi, false);
                if (d != null) { ev.AddEventHandler(obj, d); return; }
            }
        throw Error($"No method {method} matching event {ev.Name} on {root.GetType().FullName}", at);
    }

    sealed record Member(Type Type, PropertyInfo Clr, BindableProperty Bp, string Name);

    static Member FindMember(object obj, Type owner, string name, XObject at)
    {
        if (owner != null && !owner.IsInstanceOfType(obj))
        {
            var abp = owner.GetField(name + "Property", Static)?.GetValue(null) as BindableProperty
                ?? throw Error($"No attached property {owner.Name}.{name}", at);
            return new Member(abp.ReturnType, null, abp, name);
        }
        var type = obj.GetType();
        var clr = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
            .OrderBy(p => Depth(type, p.DeclaringType)).FirstOrDefault();
        var bp = type.GetField(name + "Property", Static)?.GetValue(null) as BindableProperty;
        if (clr == null && bp == null) throw Error($"No property {name} on {type.FullName}", at);
        return new Member(clr?.PropertyType ?? bp.ReturnType, clr, bp, name);
    }

    static int Depth(Type t, Type declaring)
    {
        var d = 0;
        for (; t != null && t != declaring; t = t.BaseType) d++;
        return d;
    }

    static object Get(object obj, Member m) => m.Clr?.CanRead == true ? m.Clr.GetValue(obj) : ((BindableObject)obj).GetValue(m.Bp);

    void Assign(object obj, Member m, object value, XObject at)
    {
        if (value is DynamicResource dr)
        {
            if (m.Bp != null && obj is Element el) { el.SetDynamicResource(m.Bp, dr.Key); return; }
            value = Lookup(dr.Key, out var found) ? found : throw Error($"DynamicResource {dr.Key} not found", at);
        }
        if (value is BindingBase b && !(m.Clr != null && typeof(BindingBase).IsAssignableFrom(m.Clr.PropertyType)))
        {
            if (m.Bp == null || obj is not BindableObject bo) throw Error($"{m.Name} is not bindable", at);
            bo.SetBinding(m.Bp, b);
        }
        else if (m.Clr?.SetMethod?.IsPublic == true) m.Clr.SetValue(obj, Convert(value, m.Clr.PropertyType, at));
        else if (m.Bp != null && obj is BindableObject bo) bo.SetValue(m.Bp, Convert(value, m.Bp.ReturnType, at));
        else throw Error($"{m.Name} is read-only", at);
    }

    void Put(object obj, Member m, object value, XElement at)
    {
        var writable = m.Clr?.SetMethod?.IsPublic == true || m.Bp != null;
        if (value is null or string or BindingBase or DynamicResource || !IsCollection(m.Type) || (writable && m.Type.IsInstanceOfType(value)))
        {
            Assign(obj, m, value, at);
            return;
        }
        if (!fresh.TryGetValue((obj, m.Name), out var coll))
        {
            coll = Get(obj, m);
            var styled = m.Bp != null && obj is BindableObject bo && bo.IsSet(m.Bp) && !bo.HasLocal(m.Bp);
            if (coll == null || (styled && !m.Type.IsInterface && m.Type.GetConstructor(Type.EmptyTypes) != null))
            {
                var concrete = m.Type.IsInterface ? typeof(List<>).MakeGenericType(m.Type.IsGenericType ? m.Type.GetGenericArguments()[0] : typeof(object)) : m.Type;
                coll = Activator.CreateInstance(concrete);
                Assign(obj, m, coll, at);
            }
            fresh[(obj, m.Name)] = coll;
        }
        AddTo(coll, value, at);
    }

    static bool IsCollection(Type t) => t != typeof(string) && typeof(IEnumerable).IsAssignableFrom(t);

    void AddTo(object coll, object value, XObject at)
    {
        if (coll is ResourceDictionary rd) { AddResource(rd, value, at as XElement); return; }
        var add = coll.GetType().GetInterfaces().Append(coll.GetType()).SelectMany(t => t.GetMethods())
            .FirstOrDefault(mi => mi.Name == "Add" && mi.GetParameters().Length == 1 && mi.GetParameters()[0].ParameterType.IsInstanceOfType(value));
        if (add != null) add.Invoke(coll, new[] { value });
        else if (coll is IList list) list.Add(value);
        else throw Error($"Cannot add {value?.GetType().Name} to {coll.GetType().Name}", at);
    }

    static void AddResource(ResourceDictionary rd, object value, XElement at)
    {
        var key = (string)at?.Attribute(XName.Get("Key", XmlnsMap.X));
        if (key != null) rd.Add(key, value);
        else if (value is Style style) rd.Add(style);
        else throw Error($"Resource {value?.GetType().Name} needs x:Key", at);
    }

    static string ContentProperty(Type type) => type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

    BindableProperty ResolveBindableProperty(string name, XElement e)
    {
        var dot = name.LastIndexOf('.');
        var owner = dot > 0 ? ResolveTypeName(name[..dot], e) : targets.Count > 0 ? targets.Peek() : throw Error($"No TargetType for {name}", e);
        return owner.GetField(name[(dot + 1)..] + "Property", Static)?.GetValue(null) as BindableProperty
            ?? throw Error($"No bindable property {name[(dot + 1)..]} on {owner.FullName}", e);
    }

    static Type FindType(string fullName)
    {
        Type Scan() => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        lock (typeCache)
        {
            if (typeCache.TryGetValue(fullName, out var cached)) return cached;
            var type = Scan();
            if (type == null && !referencesLoaded)
            {
                referencesLoaded = true;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().ToList())
                    foreach (var name in asm.GetReferencedAssemblies())
                        try { Assembly.Load(name); } catch (Exception) { }
                type = Scan();
            }
            return typeCache[fullName] = type;
        }
    }

    static Type ResolveType(XName name)
    {
        if (name.NamespaceName == XmlnsMap.X) return intrinsics.GetValueOrDefault(name.LocalName);
        foreach (var ns in XmlnsMap.Namespaces(name.NamespaceName))
            if (FindType(ns + "." + name.LocalName) is { } t) return t;
        return null;
    }

    static Type ResolveTypeName(string name, XElement e)
    {
        name = name?.Trim() ?? throw Error("Missing type name", e);
        var colon = name.IndexOf(':');
        var ns = colon < 0 ? e?.GetDefaultNamespace() ?? XNamespace.Get(Maui) : e.GetNamespaceOfPrefix(name[..colon]) ?? throw Error($"Unknown prefix in {name}", e);
        return ResolveType(ns + name[(colon + 1)..]) ?? throw Error($"Type {name} not found", e);
    }

    static object StaticMember(string name, XElement e)
    {
        var dot = name?.LastIndexOf('.') ?? -1;
        if (dot < 0) throw Error($"Bad x:Static {name}", e);
        var type = ResolveTypeName(name[..dot], e);
        var member = name[(dot + 1)..];
        if (type.GetField(member, Static) is { } f) return f.GetValue(null);
        if (type.GetProperty(member, Static) is { } p) return p.GetValue(null);
        throw Error($"No static member {name}", e);
    }

    object Reference(string name, XObject at)
    {
        for (var l = this; l != null; l = l.outer)
            if (l.scope.FindByName(name) is { } found) return found;
        throw Error($"x:Reference {name} not found", at);
    }

    object Value(string s, XElement e)
    {
        if (s.StartsWith("{}")) return s[2..];
        return MarkupStart.IsMatch(s) ? Markup(s.Trim(), e) : s;
    }

    object Markup(string s, XElement e)
    {
        if (!s.EndsWith("}")) throw Error($"Unterminated markup extension {s}", e);
        var body = s[1..^1].Trim();
        var name = Regex.Match(body, @"^[A-Za-z_]\w*(:[A-Za-z_]\w*)?").Value;
        var args = new List<(string, object)>();
        foreach (var item in SplitTop(body[name.Length..]))
        {
            if (string.IsNullOrWhiteSpace(item)) continue;
            var km = Regex.Match(item, @"^\s*([A-Za-z_][\w.:]*)\s*=");
            args.Add(km.Success ? (km.Groups[1].Value, Arg(item[km.Length..], e)) : (null, Arg(item, e)));
        }
        var colon = name.IndexOf(':');
        if (colon > 0 && e.GetNamespaceOfPrefix(name[..colon])?.NamespaceName == XmlnsMap.X) name = "x:" + name[(colon + 1)..];
        return Extension(name, args, e);
    }

    object Arg(string v, XElement e)
    {
        v = v.Trim();
        if (v.Length >= 2 && (v[0] == '\'' || v[0] == '"') && v[^1] == v[0])
        {
            v = v[1..^1];
            return v.StartsWith("{}") ? v[2..] : v;
        }
        return Value(v, e);
    }

    static IEnumerable<string> SplitTop(string s)
    {
        int depth = 0, start = 0;
        char quote = '\0';
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (quote != '\0') { if (c == quote) quote = '\0'; }
            else if (c == '\'' || c == '"') quote = c;
            else if (c == '{') depth++;
            else if (c == '}') depth--;
            else if (c == ',' && depth == 0) { yield return s[start..i]; start = i + 1; }
        }
        yield return s[start..];
    }

    object Extension(string name, List<(string Key, object Value)> args, XElement e)
    {
        object Arg(params string[] keys) => args.FirstOrDefault(a => a.Key == null || keys.Contains(a.Key)).Value;
        object Named(string key) => args.FirstOrDefault(a => a.Key == key).Value;
        switch (name)
        {
            case "Binding":
                var binding = new Binding { Path = "." };
                foreach (var (key, value) in args)
                {
                    if (key is null or "Path") binding.Path = (string)value;
                    else Assign(binding, FindMember(binding, null, key, e), value, e);
                }
                return binding;
            case "StaticResource":
                var resourceKey = (string)Arg("Key");
                return Lookup(resourceKey, out var found) ? found : throw Error($"StaticResource {resourceKey} not found", e);
            case "DynamicResource":
                return new DynamicResource((string)Arg("Key"));
            // AppThemeBinding gives a fixed value here: the Light one, or else Default, with no
            // binding behind it. MAUI's AppThemeBinding follows the app's current theme and
            // updates the target when the theme changes, so Dark values are never used in this
            // stub.
            case "AppThemeBinding":
                return Named("Light") ?? Named("Default");
            case "x:Null": return null;
            case "x:Type": return ResolveTypeName((string)Arg("TypeName"), e);
            case "x:Static": return StaticMember((string)Arg("Member"), e);
            case "x:Reference":
            case "Reference": return Reference((string)Arg("Name"), e);
        }
        // Any markup extension not in this switch ends here with a XamlParseException. That
        // includes OnPlatform, OnIdiom, TemplateBinding and RelativeSource, which MAUI's XAML
        // accepts.
        throw Error($"Unknown markup extension {name}", e);
    }

    bool Lookup(string key, out object value)
    {
        for (var i = chain.Count - 1; i >= 0; i--)
        {
            var rd = chain[i] as ResourceDictionary ?? (chain[i] as Element)?.ResourcesOrNull;
            if (rd != null && rd.TryGetValue(key, out value)) return true;
        }
        value = null;
        return Application.Current?.ResourcesOrNull is { } app && app.TryGetValue(key, out value);
    }

    object Convert(object value, Type type, XObject at)
    {
        if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        if (type.IsInstanceOfType(value)) return value;
        var t = Nullable.GetUnderlyingType(type) ?? type;
        if (value is string s) return FromString(s.Trim(), t, at);
        var vt = value.GetType();
        var op = t.GetMethods(Static).Concat(vt.GetMethods(Static)).FirstOrDefault(m => m.Name == "op_Implicit" && t.IsAssignableFrom(m.ReturnType)
            && m.GetParameters()[0].ParameterType.IsAssignableFrom(vt));
        if (op != null) return op.Invoke(null, new[] { value });
        if (t.GetConstructor(new[] { vt }) is { } ctor && !t.IsAbstract) return ctor.Invoke(new[] { value });
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        throw Error($"Cannot convert {vt.Name} to {t.Name}", at);
    }

    /// <summary>
    /// String conversion runs only through the fixed cases below and never reads a TypeConverter
    /// attribute on the property or type, which MAUI's XAML applies. A type handled only by such a
    /// converter falls through to the static field or property lookup, then to the all-double
    /// constructor. For example, "10,5" matches a constructor taking (double, double); anything
    /// else throws.
    /// </summary>
    object FromString(string s, Type t, XObject at)
    {
        var e = at as XElement ?? at?.Parent;
        if (t == typeof(string) || t == typeof(object)) return s;
        if (t.IsEnum) return Enum.Parse(t, s, true);
        if (t == typeof(double) && namedSizes.TryGetValue(s, out var size)) return size;
        if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        if (t == typeof(Type)) return ResolveTypeName(s, e);
        if (t == typeof(Color)) return ParseColor(s, at);
        if (t == typeof(Brush) || t == typeof(SolidColorBrush)) return Convert(ParseColor(s, at), t, at);
        if (t == typeof(GridLength)) return ParseGridLength(s);
        if (t == typeof(RowDefinitionCollection))
            return new RowDefinitionCollection(s.Split(',').Select(p => new RowDefinition(ParseGridLength(p.Trim()))).ToArray());
        if (t == typeof(ColumnDefinitionCollection))
            return new ColumnDefinitionCollection(s.Split(',').Select(p => new ColumnDefinition(ParseGridLength(p.Trim()))).ToArray());
        if (t.IsAssignableFrom(typeof(List<string>))) return s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        // Every string becomes a file image source here. MAUI's image source conversion turns an
        // absolute URI that is not a file URI into a URI image source.
        if (typeof(ImageSource).IsAssignableFrom(t)) return ImageSource.FromFile(s);
        if (t == typeof(IShape) || t.Name == "Shape")
        {
            // Only a shape name and an optional CornerRadius are read. For example,
            // "RoundRectangle 10" creates a RoundRectangle and sets CornerRadius from "10". MAUI's
            // stroke shape conversion also reads point lists for Line, Polygon and Polyline and
            // path data for Path; here those arguments go to CornerRadius and fail.
            var parts = s.Split(new[] { ' ', ',' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var shape = Activator.CreateInstance(ResolveType(XName.Get(parts[0], Maui)) ?? throw Error($"Unknown shape {s}", at));
            if (parts.Length > 1) Assign(shape, FindMember(shape, null, "CornerRadius", at), parts[1], at);
            return shape;
        }
        if (t.GetField(s, Static | BindingFlags.IgnoreCase) is { } f && t.IsAssignableFrom(f.FieldType)) return f.GetValue(null);
        if (t.GetProperty(s, Static | BindingFlags.IgnoreCase) is { } p && t.IsAssignableFrom(p.PropertyType)) return p.GetValue(null);
        var numbers = s.Split(',').Select(x => double.TryParse(x.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (double?)d : null).ToArray();
        if (numbers.All(n => n != null) && t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == numbers.Length
                && c.GetParameters().All(p => p.ParameterType == typeof(double))) is { } nctor)
            return nctor.Invoke(numbers.Select(n => (object)n.Value).ToArray());
        throw Error($"Cannot convert \"{s}\" to {t.Name}", at);
    }

    static Color ParseColor(string s, XObject at)
    {
        // Only '#' hex strings and field names of Colors parse here. MAUI's color parsing also
        // accepts forms such as rgb(...), rgba(...), hsl(...) and hsla(...), which throw in this
        // stub.
        if (s.StartsWith("#")) return Color.FromArgb(s);
        if (typeof(Colors).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null) is Color c) return c;
        throw Error($"Unknown color {s}", at);
    }

    static GridLength ParseGridLength(string s)
    {
        if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
        if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], CultureInfo.InvariantCulture), GridUnitType.Star);
        return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
    }
}
