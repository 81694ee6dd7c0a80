// Stand-in for Xamarin.Forms (Xamarin.Forms.Xaml), written from this project's calls: view.LoadFromXaml(typeof(X))
// (from the generated InitializeComponent) reads the .xaml embedded as "<x:Class>.xaml" in X's assembly and builds
// its object tree onto view: elements of the forms and clr-namespace xmlns, attributes, property elements, content
// properties, attached properties, markup extensions ({Binding}, {StaticResource}, {OnPlatform},
// {ConstraintExpression}, {AppThemeBinding}, {x:Type}, {x:Static}, {x:Null}), x:Name / x:Key / x:TypeArguments,
// DataTemplate (built anew at each CreateContent), resources, styles, setters, triggers and event handlers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Builds a view's object tree from its embedded XAML by reflection. Load reads the resource
    /// named after callingType's full name plus ".xaml", which is parsed once and cached, and gives
    /// the view a fresh name scope. Fill then sets each element's resources first, then its
    /// attributes, then its other property elements, then its content children. Fill, CreateObject
    /// and SetValues recurse through one shared parents list, which Fill pushes and pops so that
    /// StaticResource and Setter lookups see the enclosing objects. A load error comes out wrapped
    /// once, with the resource name and its line and column.
    /// </summary>
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }

    internal sealed class XamlLoader
    {
        private const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        private const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        private static readonly XName XName_ = XName.Get("Name", XNs);
        private static readonly XName XKey = XName.Get("Key", XNs);
        private static readonly XName XTypeArguments = XName.Get("TypeArguments", XNs);
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();
        private static readonly Dictionary<string, XDocument> DocumentCache = new Dictionary<string, XDocument>();

        private readonly Type _callingType;
        private readonly string _resourceName;
        private readonly object _root;

        private XamlLoader(Type callingType, string resourceName, object root)
        {
            _callingType = callingType;
            _resourceName = resourceName;
            _root = root;
        }

        internal static void Load(object view, Type callingType)
        {
            string name = callingType.FullName + ".xaml";
            XDocument document;
            lock (DocumentCache)
            {
                if (!DocumentCache.TryGetValue(name, out document))
                {
                    using (Stream stream = callingType.Assembly.GetManifestResourceStream(name))
                    {
                        if (stream == null)
                            throw new InvalidOperationException($"No embedded XAML resource \"{name}\" in assembly {callingType.Assembly.GetName().Name}");
                        document = XDocument.Load(stream, LoadOptions.SetLineInfo);
                    }
                    DocumentCache[name] = document;
                }
            }
            var scope = new Dictionary<string, object>();
            if (view is Element element)
                element.NameScope = scope;
            new XamlLoader(callingType, name, view).Fill(view, document.Root, new List<object>(), scope);
        }

        // Sets the members of obj from element's attributes and children. parents: the enclosing objects, outermost
        // first (for {StaticResource} and Setter target types); scope: the name scope x:Name registers into.
        private void Fill(object obj, XElement element, List<object> parents, Dictionary<string, object> scope)
        {
            string name = (string)element.Attribute(XName_);
            if (name != null)
            {
                scope[name] = obj;
                if (obj is Element named && string.IsNullOrEmpty(named.StyleId))
                    named.StyleId = name;
            }
            parents.Add(obj);
            try
            {
                List<XElement> children = element.Elements().ToList();
                foreach (XElement child in children.Where(c => IsPropertyElement(c) && PropertyName(c) == "Resources"))
                    SetPropertyElement(obj, child, parents, scope);
                IEnumerable<XAttribute> attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration);
                if (obj is Setter)
                    attributes = attributes.OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1);
                foreach (XAttribute attribute in attributes)
                    At(attribute, () => SetAttribute(obj, attribute, element, parents, scope));
                foreach (XElement child in children.Where(c => IsPropertyElement(c) && PropertyName(c) != "Resources"))
                    SetPropertyElement(obj, child, parents, scope);
                List<XElement> content = children.Where(c => !IsPropertyElement(c)).ToList();
                if (content.Count > 0)
                {
                    string property = obj is IDictionary<string, object> ? null : ContentProperty(obj.GetType());
                    if (property != null)
                        SetValues(obj, obj.GetType(), property, content, parents, scope);
                    else
                        foreach (XElement child in content)
                            AddItem(obj, CreateObject(child, parents, scope), child);
                }
            }
            finally
            {
                parents.RemoveAt(parents.Count - 1);
            }
        }

        private void SetAttribute(object obj, XAttribute attribute, XElement element, List<object> parents, Dictionary<string, object> scope)
        {
            XNamespace ns = attribute.Name.Namespace;
            if (ns == XNs || ns != XNamespace.None && ns != FormsNs && !ns.NamespaceName.StartsWith("clr-namespace:") && !ns.NamespaceName.StartsWith("using:"))
                return;
            string local = attribute.Name.LocalName;
            if (local == "TargetType" && obj.GetType().GetConstructor(Type.EmptyTypes) == null)
                return;     // passed to the constructor
            object value = ParseValue(attribute.Value, element, parents);
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                Type owner = ResolveType(ns == XNamespace.None ? element.GetDefaultNamespace() : ns, local.Substring(0, dot), null);
                SetMember(obj, owner, local.Substring(dot + 1), value, element);
            }
            else if (obj is Setter setter && local == "Property")
                setter.Property = ResolveSetterProperty(attribute.Value, element, parents);
            else if (obj is Setter valueSetter && local == "Value")
                valueSetter.Value = value is BindingBase ? value : Convert(value, valueSetter.Property?.ReturnType, element);
            else
                SetMember(obj, obj.GetType(), local, value, element);
        }

        // <Owner.Prop> children: one child is assigned (converted) unless the member is a collection it cannot be
        // assigned to; several children, or keyed children, are added to the member's collection or dictionary.
        private void SetPropertyElement(object obj, XElement propertyElement, List<object> parents, Dictionary<string, object> scope)
        {
            At(propertyElement, () =>
            {
                string local = propertyElement.Name.LocalName;
                Type owner = ResolveType(propertyElement.Name.Namespace, local.Substring(0, local.IndexOf('.')), null);
                if (owner.IsInstanceOfType(obj))
                    owner = obj.GetType();
                List<XElement> children = propertyElement.Elements().ToList();
                if (obj is Setter setter && PropertyName(propertyElement) == "Value" && children.Count == 1)
                {
                    object value = CreateObject(children[0], parents, scope);
                    setter.Value = value is BindingBase ? value : Convert(value, setter.Property?.ReturnType, children[0]);
                }
                else
                    SetValues(obj, owner, PropertyName(propertyElement), children, parents, scope);
            });
        }

        private void SetValues(object obj, Type owner, string property, List<XElement> children, List<object> parents, Dictionary<string, object> scope)
        {
            PropertyInfo clr = owner.IsInstanceOfType(obj) ? FindProperty(owner, property) : null;
            Type memberType = clr?.PropertyType ?? FindBindableProperty(owner, property)?.ReturnType;
            object collection = null;
            foreach (XElement child in children)
            {
                object value = CreateObject(child, parents, scope);
                bool keyed = child.Attribute(XKey) != null;
                if (!keyed && children.Count == 1 && memberType != null && Assignable(memberType, value, clr))
                {
                    At(child, () => SetMember(obj, owner, property, value, child));
                    continue;
                }
                if (collection == null)
                {
                    collection = clr?.GetValue(obj);
                    if (collection == null && clr != null && clr.CanWrite)
                    {
                        collection = Activator.CreateInstance(memberType);
                        clr.SetValue(obj, collection);
                    }
                    if (collection == null)
                        throw Error(child, $"{owner.Name}.{property} is not a collection");
                }
                AddItem(collection, value, child);
            }
        }

        // Whether value can be set on a member of type memberType (rather than added to the collection it holds).
        private static bool Assignable(Type memberType, object value, PropertyInfo clr)
        {
            if (value == null || memberType.IsInstanceOfType(value))
                return clr == null || clr.CanWrite || !(value is IDictionary<string, object>);
            if (value is BindingBase || value is string)
                return true;
            Type type = value.GetType();
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(OnPlatform<>);
        }

        private void AddItem(object collection, object value, XElement child)
        {
            At(child, () =>
            {
                string key = (string)child.Attribute(XKey);
                if (collection is IDictionary<string, object> dictionary)
                {
                    if (value is IDictionary<string, object> merged && key == null)
                    {
                        foreach (KeyValuePair<string, object> entry in merged)
                            dictionary[entry.Key] = entry.Value;
                    }
                    else
                        dictionary.Add(key ?? throw Error(child, "Resource without x:Key"), value);
                }
                else if (collection is IList list)
                    list.Add(value);
                else
                {
                    MethodInfo add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1
                        && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
                    if (add == null)
                        throw Error(child, $"Cannot add {value?.GetType().Name} to {collection.GetType().Name}");
                    add.Invoke(collection, new[] { value });
                }
            });
        }

        // Sets property name (declared on owner; an attached property when obj is not an owner) to value: events are
        // wired to the root object's method, bindings go through SetBinding, other values are converted.
        private void SetMember(object obj, Type owner, string name, object value, XElement element)
        {
            bool attached = !owner.IsInstanceOfType(obj);
            if (!attached)
            {
                EventInfo eventInfo = owner.GetEvent(name);
                if (eventInfo != null)
                {
                    eventInfo.AddEventHandler(obj, Handler(eventInfo.EventHandlerType, (string)value));
                    return;
                }
            }
            PropertyInfo clr = attached ? null : FindProperty(owner, name);
            BindableProperty property = FindBindableProperty(owner, name);
            if (value is BindingBase binding && (clr == null || !clr.PropertyType.IsInstanceOfType(value)))
            {
                if (property == null || !(obj is BindableObject bindable))
                    throw new InvalidOperationException($"No bindable property {owner.Name}.{name}");
                bindable.SetBinding(property, binding);
            }
            else if (clr != null && clr.CanWrite && clr.SetMethod.IsPublic)
                clr.SetValue(obj, Convert(value, clr.PropertyType, element));
            else if (property != null && obj is BindableObject bindable)
                bindable.SetValue(property, Convert(value, property.ReturnType, element));
            else
                throw new InvalidOperationException($"No settable property {owner.Name}.{name}");
        }

        private Delegate Handler(Type handlerType, string methodName)
        {
            for (Type type = _root.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == 2);
                if (method != null)
                    return Delegate.CreateDelegate(handlerType, _root, method);
            }
            throw new InvalidOperationException($"No method {methodName} on {_root.GetType().Name}");
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        private static BindableProperty FindBindableProperty(Type type, string name)
        {
            FieldInfo field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null) as BindableProperty;
        }

        // Setter Property="Name" (on the enclosing Style's or trigger's TargetType) or "Owner.Name" (attached).
        private BindableProperty ResolveSetterProperty(string text, XElement element, List<object> parents)
        {
            int dot = text.IndexOf('.');
            Type owner = dot > 0
                ? ResolveTypeName(text.Substring(0, dot), element)
                : parents.Select(p => p.GetType().GetProperty("TargetType")?.GetValue(p) as Type).LastOrDefault(t => t != null);
            string name = dot > 0 ? text.Substring(dot + 1) : text;
            return (owner == null ? null : FindBindableProperty(owner, name))
                ?? throw new InvalidOperationException($"No bindable property {owner?.Name}.{name} for Setter");
        }

        private object CreateObject(XElement element, List<object> parents, Dictionary<string, object> scope)
        {
            object result = null;
            At(element, () =>
            {
                Type type = ResolveType(element.Name.Namespace, element.Name.LocalName, (string)element.Attribute(XTypeArguments), element);
                if (type == typeof(DataTemplate))
                {
                    result = Template(element, parents);
                    return;
                }
                if (!element.HasElements && element.Value.Trim().Length > 0 && ContentProperty(type) == null)
                {
                    result = Convert(element.Value, type, element);    // <Color x:Key="...">#F7941D</Color>
                    return;
                }
                object obj = Instantiate(type, element);
                Fill(obj, element, parents, scope);
                result = obj;
            });
            return result;
        }

        // The template's content is built anew, in its own name scope, each time CreateContent runs.
        private DataTemplate Template(XElement element, List<object> parents)
        {
            XElement content = element.Elements().FirstOrDefault(e => !IsPropertyElement(e));
            List<object> enclosing = parents.ToList();
            return new DataTemplate(() =>
            {
                if (content == null)
                    return null;
                object obj = null;
                At(content, () =>
                {
                    Type type = ResolveType(content.Name.Namespace, content.Name.LocalName, (string)content.Attribute(XTypeArguments), content);
                    obj = Instantiate(type, content);
                    var scope = new Dictionary<string, object>();
                    if (obj is Element templateRoot)
                        templateRoot.NameScope = scope;
                    Fill(obj, content, enclosing.ToList(), scope);
                });
                return obj;
            });
        }

        // Types without a parameterless constructor (Style, DataTrigger) take their TargetType.
        private object Instantiate(Type type, XElement element)
        {
            if (type.GetConstructor(Type.EmptyTypes) != null || type.IsValueType)
                return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(Type) });
            string targetType = (string)element.Attribute("TargetType");
            if (ctor == null || targetType == null)
                throw new InvalidOperationException($"Cannot create {type.Name}");
            return ctor.Invoke(new object[] { ResolveTypeName(targetType, element) });
        }

        private static bool IsPropertyElement(XElement element)
        {
            return element.Name.LocalName.IndexOf('.') > 0;
        }

        private static string PropertyName(XElement propertyElement)
        {
            string local = propertyElement.Name.LocalName;
            return local.Substring(local.IndexOf('.') + 1);
        }

        // The [ContentProperty] of type (base types included); null for collections (TableRoot, TableSection,
        // ResourceDictionary), whose child elements are added to themselves.
        private static string ContentProperty(Type type)
        {
            return type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
        }

        private object Convert(object value, Type type, XElement element)
        {
            return XamlValues.Convert(value, type, name => ResolveTypeName(name, element));
        }

        // ---- Markup extensions ----

        private object ParseValue(string text, XElement element, List<object> parents)
        {
            if (text.StartsWith("{}"))
                return text.Substring(2);
            if (!text.StartsWith("{"))
                return text;
            int position = 0;
            return ParseMarkup(text, ref position, element, parents);
        }

        private object ParseMarkup(string text, ref int i, XElement element, List<object> parents)
        {
            i++;    // '{'
            int start = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '}' && text[i] != ',')
                i++;
            string name = text.Substring(start, i - start);
            var positional = new List<object>();
            var named = new Dictionary<string, object>();
            while (i < text.Length && text[i] != '}')
            {
                SkipSpace(text, ref i);
                if (i < text.Length && text[i] == ',')
                {
                    i++;
                    continue;
                }
                if (i >= text.Length || text[i] == '}')
                    break;
                object first = ParseArgument(text, ref i, element, parents, out bool isText);
                SkipSpace(text, ref i);
                if (isText && i < text.Length && text[i] == '=')
                {
                    i++;
                    SkipSpace(text, ref i);
                    named[((string)first).Trim()] = ParseArgument(text, ref i, element, parents, out _);
                }
                else
                    positional.Add(first);
            }
            i++;    // '}'
            return Evaluate(name, positional, named, element, parents);
        }

        private object ParseArgument(string text, ref int i, XElement element, List<object> parents, out bool isText)
        {
            isText = false;
            if (text[i] == '{')
                return ParseMarkup(text, ref i, element, parents);
            isText = true;
            if (text[i] == '\'' || text[i] == '"')
            {
                char quote = text[i];
                int end = text.IndexOf(quote, i + 1);
                string quoted = text.Substring(i + 1, end - i - 1);
                i = end + 1;
                return quoted;
            }
            var builder = new StringBuilder();
            while (i < text.Length && text[i] != ',' && text[i] != '=' && text[i] != '}')
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                    i++;
                builder.Append(text[i++]);
            }
            return builder.ToString().Trim();
        }

        private static void SkipSpace(string text, ref int i)
        {
            while (i < text.Length && char.IsWhiteSpace(text[i]))
                i++;
        }

        private object Evaluate(string name, List<object> positional, Dictionary<string, object> named, XElement element, List<object> parents)
        {
            object Arg(string key, int index = -1)
            {
                if (named.TryGetValue(key, out object value))
                    return value;
                return index >= 0 && index < positional.Count ? positional[index] : null;
            }
            string ns = name.Contains(":") ? element.GetNamespaceOfPrefix(name.Substring(0, name.IndexOf(':')))?.NamespaceName : FormsNs;
            string local = name.Substring(name.IndexOf(':') + 1);
            if (local.EndsWith("Extension"))
                local = local.Substring(0, local.Length - "Extension".Length);
            if (ns == XNs)
            {
                switch (local)
                {
                    case "Null":
                        return null;
                    case "Type":
                        return ResolveTypeName((string)Arg("TypeName", 0), element);
                    case "Static":
                        string member = (string)Arg("Member", 0);
                        int dot = member.LastIndexOf('.');
                        Type owner = ResolveTypeName(member.Substring(0, dot), element);
                        string memberName = member.Substring(dot + 1);
                        const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                        return (object)owner.GetField(memberName, flags)?.GetValue(null) ?? owner.GetProperty(memberName, flags)?.GetValue(null);
                }
            }
            switch (local)
            {
                case "Binding":
                    // Only Path, Mode, Converter, ConverterParameter, StringFormat and Source are
                    // read here. Other named arguments, such as FallbackValue, TargetNullValue or
                    // UpdateSourceEventName, are dropped without notice, while Xamarin.Forms
                    // applies them.
                    return new Binding((string)Arg("Path", 0) ?? ".",
                        named.TryGetValue("Mode", out object mode) ? (BindingMode)Enum.Parse(typeof(BindingMode), (string)mode, true) : BindingMode.Default,
                        (IValueConverter)Arg("Converter"), Arg("ConverterParameter"), (string)Arg("StringFormat"), Arg("Source"));
                case "StaticResource":
                    return StaticResource((string)Arg("Key", 0), element, parents);
                case "OnPlatform":
                    return Arg(Device.RuntimePlatform) ?? Arg("Default");
                case "AppThemeBinding":
                    // This stub always takes the Light value, falling back to Default, and sets it
                    // only once. Xamarin.Forms picks the value for the current app theme, Dark
                    // included, and updates it when the theme changes.
                    return Arg("Light") ?? Arg("Default");
                case "ConstraintExpression":
                    return Constraint((string)Arg("Type"), (string)Arg("Property"), Arg("Factor"), Arg("Constant"));
            }
            // Any other extension throws here, for example {DynamicResource}, {x:Reference},
            // {x:Array}, {TemplateBinding}, {OnIdiom} or a custom IMarkupExtension class.
            // Xamarin.Forms resolves and evaluates all of these.
            throw new InvalidOperationException($"Unknown markup extension {{{name}}}");
        }

        private static Constraint Constraint(string type, string property, object factorText, object constantText)
        {
            double factor = factorText == null ? 1 : double.Parse((string)factorText, CultureInfo.InvariantCulture);
            double constant = constantText == null ? 0 : double.Parse((string)constantText, CultureInfo.InvariantCulture);
            if (type == "Constant")
                return Xamarin.Forms.Constraint.Constant(constant);
            // Only Constant and RelativeToParent are built here. Xamarin.Forms also supports
            // RelativeToView with an ElementName, which this stub rejects with an exception.
            if (type != "RelativeToParent")
                throw new InvalidOperationException($"ConstraintExpression Type={type} is not supported");
            return Xamarin.Forms.Constraint.RelativeToParent(parent =>
                System.Convert.ToDouble(parent.GetType().GetProperty(property).GetValue(parent), CultureInfo.InvariantCulture) * factor + constant);
        }

        // The enclosing elements' resources (innermost first), then the application's.
        private object StaticResource(string key, XElement element, List<object> parents)
        {
            for (int i = parents.Count - 1; i >= 0; i--)
            {
                object parent = parents[i];
                IDictionary<string, object> resources = parent as IDictionary<string, object>
                    ?? (parent as VisualElement)?.Resources ?? (parent as Application)?.Resources;
                if (resources != null && resources.TryGetValue(key, out object value))
                    return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                return appValue;
            throw new InvalidOperationException($"StaticResource not found for key {key}");
        }

        // ---- Types ----

        private Type ResolveTypeName(string name, XElement element)
        {
            int colon = name.IndexOf(':');
            XNamespace ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(name.Substring(0, colon));
            return ResolveType(ns, name.Substring(colon + 1), null, element);
        }

        private Type ResolveType(XNamespace ns, string name, string typeArguments, XElement element = null)
        {
            Type[] arguments = typeArguments?.Split(',').Select(a => ResolveTypeName(a.Trim(), element)).ToArray();
            string key = ns.NamespaceName + "|" + name + "|" + _callingType.Assembly.FullName;
            Type type;
            lock (TypeCache)
            {
                if (!TypeCache.TryGetValue(key, out type))
                    TypeCache[key] = type = FindType(ns.NamespaceName, name, arguments?.Length ?? 0);
            }
            if (type == null)
                throw new InvalidOperationException($"Type {name} not found in xmlns {ns.NamespaceName}");
            return arguments == null ? type : type.MakeGenericType(arguments);
        }

        private Type FindType(string ns, string name, int arity)
        {
            string clrName = arity > 0 ? name + "`" + arity : name;
            if (ns == XNs)
            {
                switch (name)
                {
                    case "Boolean": return typeof(bool);
                    case "String": return typeof(string);
                    case "Int32": return typeof(int);
                    case "Int64": return typeof(long);
                    case "Double": return typeof(double);
                    case "Single": return typeof(float);
                    case "Decimal": return typeof(decimal);
                    case "Char": return typeof(char);
                    case "TimeSpan": return typeof(TimeSpan);
                    case "Uri": return typeof(Uri);
                    case "Object": return typeof(object);
                }
                return null;
            }
            if (ns == FormsNs)
                return typeof(Element).Assembly.GetType("Xamarin.Forms." + clrName);
            string clrNamespace = null;
            string assemblyName = null;
            foreach (string part in ns.Substring(ns.IndexOf(':') + 1).Split(';'))
            {
                string trimmed = part.Trim();
                if (trimmed.StartsWith("assembly="))
                    assemblyName = trimmed.Substring("assembly=".Length).Trim();
                else if (clrNamespace == null)
                    clrNamespace = trimmed;
            }
            string fullName = clrNamespace + "." + clrName;
            Assembly assembly = _callingType.Assembly;
            if (!string.IsNullOrEmpty(assemblyName) && assembly.GetName().Name != assemblyName)
            {
                try
                {
                    assembly = Assembly.Load(new AssemblyName(assemblyName));
                }
                catch (IOException)
                {
                    assembly = null;
                }
            }
            return assembly?.GetType(fullName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        // ---- Errors with the file and line ----

        private void At(XObject node, Action action)
        {
            try
            {
                action();
            }
            catch (XamlLoadException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Exception inner = exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception;
                if (inner is XamlLoadException)
                    throw inner;
                throw Error(node, inner.Message, inner);
            }
        }

        private Exception Error(XObject node, string message, Exception inner = null)
        {
            var info = (IXmlLineInfo)node;
            // Load errors here are XamlLoadException, with a "resource(line,column): message"
            // text. Xamarin.Forms reports XAML load errors as XamlParseException instead.
            return new XamlLoadException($"{_resourceName}({info.LineNumber},{info.LinePosition}): {message}", inner);
        }
    }

    internal sealed class XamlLoadException : Exception
    {
        public XamlLoadException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
