// Stand-in of the Windows Phone 7 platform's XAML parser (Application.LoadComponent): builds a
// component's element tree from its XAML, which the stand-in's XAML step (Xaml.targets) keeps
// as a resource. Attribute values are converted and set, {StaticResource} comes from the
// resources in scope, the application's and the phone theme's, {Binding} is bound to the
// DataContext, event attributes are subscribed to the component's handler of that name, and
// DataTemplates keep their XAML to build one element tree per item.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes", "System.Windows.Documents",
        };

        private class Context
        {
            public object Component;
            public Dictionary<string, object> Scope = new Dictionary<string, object>();
            public List<ResourceDictionary> Resources = new List<ResourceDictionary>();
        }

        public static void Load(object component, Uri resourceLocator)
        {
            XDocument doc;
            using (var stream = Application.OpenResource(resourceLocator.OriginalString))
            {
                if (stream == null) throw new InvalidOperationException("No XAML resource " + resourceLocator);
                doc = XDocument.Load(stream);
            }
            var context = new Context { Component = component };
            Apply(component, doc.Root, context);
            if (component is FrameworkElement fe) fe.NameScope = context.Scope;
        }

        private static object Create(XElement element, Context context)
        {
            Type type = ResolveType(element.Name, context);
            if (typeof(DataTemplate).IsAssignableFrom(type))
            {
                var template = (DataTemplate)Activator.CreateInstance(type);
                XElement content = element.Elements().FirstOrDefault();
                var resources = context.Resources.ToList();
                object component = context.Component;
                template.Build = () =>
                {
                    if (content == null) return null;
                    var inner = new Context { Component = component, Resources = resources };
                    object root = Create(content, inner);
                    if (root is FrameworkElement fe) fe.NameScope = inner.Scope;
                    return root;
                };
                return template;
            }
            if (type.IsPrimitive || type == typeof(string)) return Convert(element.Value, type, context);
            object obj = Activator.CreateInstance(type);
            if (obj is Storyboard storyboard) storyboard.NameScopeOwner = context.Component as FrameworkElement;
            Apply(obj, element, context);
            return obj;
        }

        private static void Apply(object obj, XElement element, Context context)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration) continue;
                XName name = attribute.Name;
                if (name == X + "Name" || (name.Namespace == XNamespace.None && name.LocalName == "Name"))
                {
                    context.Scope[attribute.Value] = obj;
                    SetProperty(obj, "Name", attribute.Value);
                    continue;
                }
                if (name.Namespace == X) continue;
                if (name.LocalName.Contains('.'))
                {
                    if (name.Namespace != XNamespace.None && !name.NamespaceName.StartsWith("clr-namespace:")) continue;
                    XName attached = name.Namespace == XNamespace.None ? XName.Get(name.LocalName, element.GetDefaultNamespace().NamespaceName) : name;
                    SetAttached(obj, attached, Value(attribute.Value, context), context);
                    continue;
                }
                if (name.Namespace != XNamespace.None) continue;
                EventInfo ev = obj.GetType().GetEvent(name.LocalName);
                if (ev != null)
                {
                    MethodInfo handler = context.Component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new InvalidOperationException("No handler " + attribute.Value + " on " + context.Component.GetType());
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, context.Component, handler));
                    continue;
                }
                object value = Value(attribute.Value, context);
                if (value is Binding binding)
                {
                    (obj as FrameworkElement)?.SetBinding(name.LocalName, binding);
                    continue;
                }
                SetProperty(obj, name.LocalName, value, context);
            }

            var ownResources = obj is FrameworkElement holder ? holder.Resources : (obj as Application)?.Resources;
            if (ownResources != null) context.Resources.Add(ownResources);
            try
            {
                foreach (XElement child in element.Elements())
                {
                    string local = child.Name.LocalName;
                    int dot = local.IndexOf('.');
                    if (dot > 0)
                    {
                        Type owner = ResolveType(XName.Get(local.Substring(0, dot), child.Name.NamespaceName), context);
                        string property = local.Substring(dot + 1);
                        if (owner.IsInstanceOfType(obj)) SetPropertyElement(obj, property, child, context);
                        else foreach (XElement value in child.Elements()) SetAttached(obj, child.Name, Create(value, context), context);
                        continue;
                    }
                    AddContent(obj, child, context);
                }
                if (!element.HasElements && element.Value.Length > 0 && !(obj.GetType().IsPrimitive || obj is string))
                {
                    string content = ContentProperty(obj.GetType());
                    if (content != null) SetProperty(obj, content, element.Value, context);
                }
            }
            finally
            {
                if (ownResources != null) context.Resources.Remove(ownResources);
            }
        }

        private static void AddContent(object obj, XElement child, Context context)
        {
            string content = ContentProperty(obj.GetType()) ?? throw new InvalidOperationException(obj.GetType() + " takes no content");
            SetPropertyElement(obj, content, child, context, single: true);
        }

        /// <summary>Sets a property from child elements: added to it when it is a collection, else assigned.</summary>
        private static void SetPropertyElement(object obj, string property, XElement holder, Context context, bool single = false)
        {
            PropertyInfo p = FindProperty(obj.GetType(), property);
            // A property element naming an unknown property is skipped silently here, where the
            // platform's parser raises a XamlParseException.
            if (p == null) return;
            IEnumerable<XElement> children = single ? new[] { holder } : holder.Elements();
            foreach (XElement child in children)
            {
                object value = Create(child, context);
                object current = p.CanRead ? p.GetValue(obj) : null;
                if (p.CanWrite && p.PropertyType.IsInstanceOfType(value)) SetProperty(obj, property, value, context);
                else if (current is IDictionary dictionary)
                    dictionary[(object)child.Attribute(X + "Key")?.Value ?? child.Attribute(X + "Name")?.Value] = value;
                else if (current is IList list) list.Add(value);
                else SetProperty(obj, property, value, context);
            }
        }

        private static void SetAttached(object obj, XName name, object value, Context context)
        {
            string local = name.LocalName;
            int dot = local.IndexOf('.');
            Type owner = ResolveType(XName.Get(local.Substring(0, dot), name.NamespaceName), context);
            string property = local.Substring(dot + 1);
            MethodInfo setter = owner.GetMethod("Set" + property, BindingFlags.Static | BindingFlags.Public);
            // A {Binding} on an attached property is dropped here, and so is an attached property
            // whose owner has no public static Set method. The platform's parser binds such
            // values.
            if (setter == null || value is Binding) return;
            setter.Invoke(null, new[] { obj, Convert(value, setter.GetParameters()[1].ParameterType, context) });
        }

        /// <summary>Sets a property by name, converting a string value to the property's type; unknown names are ignored.</summary>
        internal static void SetProperty(object obj, string name, object value, object context = null)
        {
            PropertyInfo p = FindProperty(obj.GetType(), name);
            if (p != null && p.CanWrite && p.SetMethod.IsPublic)
            {
                object converted = Convert(value, p.PropertyType, context as Context);
                p.SetValue(obj, converted);
                return;
            }
            DependencyProperty dp = DependencyProperty.Find(obj.GetType(), name);
            if (dp != null && obj is DependencyObject d) d.SetValue(dp, Convert(value, dp.PropertyType, context as Context));
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }

        private static string ContentProperty(Type type) => type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

        /// <summary>A markup extension's value, or the attribute's text.</summary>
        private static object Value(string text, Context context)
        {
            // Text beginning with the "{}" escape is returned whole, the "{}" included. The
            // platform's parser drops the "{}" and keeps only the rest.
            if (!text.StartsWith("{") || text.StartsWith("{}")) return text;
            string inner = text.Substring(1, text.Length - 2).Trim();
            int space = inner.IndexOf(' ');
            string kind = space < 0 ? inner : inner.Substring(0, space);
            string rest = space < 0 ? "" : inner.Substring(space + 1).Trim();
            switch (kind)
            {
                case "StaticResource":
                    return FindResource(rest, context) ?? throw new InvalidOperationException("No resource " + rest);
                case "x:Null":
                    return null;
                case "Binding":
                    // Everything after the keyword becomes the path. So "{Binding Name,
                    // Mode=TwoWay}" yields the path "Name, Mode=TwoWay", and Mode, Converter,
                    // ElementName and other settings are never applied, unlike on the platform.
                    return new Binding { Path = rest.StartsWith("Path=") ? rest.Substring(5) : rest };
                default:
                    // A markup extension with no case here, such as TemplateBinding or
                    // RelativeSource, gives null in this stub, while the platform's parser
                    // evaluates it.
                    return null;
            }
        }

        private static object FindResource(string key, Context context)
        {
            if (context != null)
                for (int i = context.Resources.Count - 1; i >= 0; i--)
                    if (context.Resources[i].ContainsKey(key)) return context.Resources[i][key];
            var app = Application.Current?.Resources;
            if (app != null && app.ContainsKey(key)) return app[key];
            var theme = PhoneTheme.Resources();
            return theme.ContainsKey(key) ? theme[key] : null;
        }

        private static Type ResolveType(XName name, Context context)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> candidates;
            if (ns == Presentation.NamespaceName || ns == "")
                candidates = PresentationNamespaces.Select(n => n + "." + name.LocalName);
            else if (ns.StartsWith("clr-namespace:"))
                candidates = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName };
            else
                throw new InvalidOperationException("Unknown XAML namespace " + ns);
            var assemblies = new[] { typeof(XamlLoader).Assembly, context?.Component.GetType().Assembly, Application.Current?.GetType().Assembly }
                .Where(a => a != null).Distinct().ToList();
            foreach (string candidate in candidates)
                foreach (Assembly a in assemblies.Concat(assemblies.SelectMany(a => a.GetReferencedAssemblies().Select(Load))).Where(a => a != null))
                {
                    Type t = a.GetType(candidate);
                    if (t != null) return t;
                }
            throw new InvalidOperationException("Unknown XAML type " + name);
        }

        private static Assembly Load(AssemblyName name)
        {
            try { return Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(XamlLoader).Assembly).LoadFromAssemblyName(name); }
            catch (Exception) { return null; }
        }

        /// <summary>Converts a XAML text to the type a property takes.</summary>
        private static object Convert(object value, Type type, Context context)
        {
            if (type == typeof(string) && value != null && !(value is string)) return value.ToString();
            if (!(value is string s) || type == typeof(string) || type == typeof(object)) return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            var inv = CultureInfo.InvariantCulture;
            double[] numbers() => s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, inv)).ToArray();
            if (type == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, inv);
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type.IsPrimitive) return System.Convert.ChangeType(s, type, inv);
            if (type == typeof(Thickness))
            {
                var n = numbers();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }

            if (type == typeof(Color)) return ParseColor(s);
            if (type.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(ParseColor(s));
            if (type == typeof(FontFamily)) return new FontFamily(s);
            if (type == typeof(FontWeight)) return typeof(FontWeights).GetProperty(s).GetValue(null);
            if (type == typeof(FontStyle)) return typeof(FontStyles).GetProperty(s).GetValue(null);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type.IsAssignableFrom(typeof(BitmapImage))) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (type == typeof(PropertyPath)) return new PropertyPath(s);
            // Any type with no case above, for example GridLength, CornerRadius or Point, comes
            // out null here. The platform's type converters would parse the text for these.
            return null;
        }

        private static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                string hex = s.Substring(1);
                if (hex.Length == 6) hex = "FF" + hex;
                uint v = uint.Parse(hex, NumberStyles.HexNumber);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var named = typeof(Colors).GetProperty(s);
            // An unknown color name gives Transparent here, where the platform's parser rejects
            // the value with an error.
            return named != null ? (Color)named.GetValue(null) : Colors.Transparent;
        }
    }
}
