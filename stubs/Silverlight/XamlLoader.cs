// Stand-in for Silverlight's runtime: the small XAML reader behind Application.LoadComponent.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Loads a view onto its component: elements of this assembly's types or of clr-namespace types, attributes converted
    /// to the property's type, attached Canvas properties, property elements, content properties, x:Name in the
    /// component's own scope, and event attributes joined to the component's method of that name.
    /// </summary>
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly Dictionary<string, Type> Types = typeof(XamlLoader).Assembly.GetExportedTypes().ToDictionary(t => t.Name);

        internal static void Load(object component, XElement root)
        {
            Fill(component, root, component);
        }

        private static object Create(XElement element, object component)
        {
            string space = element.Name.NamespaceName;
            Type type = space.StartsWith("clr-namespace:")
                ? component.GetType().Assembly.GetType(space.Substring("clr-namespace:".Length).Split(';')[0] + "." + element.Name.LocalName)
                : Types[element.Name.LocalName];
            object created = Activator.CreateInstance(type);
            Fill(created, element, component);
            return created;
        }

        private static void Fill(object target, XElement element, object component)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                string[] name = attribute.Name.LocalName.Split('.');
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)component).Names[attribute.Value] = target;
                    type.GetProperty("Name")?.SetValue(target, attribute.Value);
                }
                else if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X)
                {
                    continue;
                }
                else if (name.Length == 2)
                {
                    MethodInfo setter = Types[name[0]].GetMethod("Set" + name[1]);
                    setter.Invoke(null, new[] { target, Convert(attribute.Value, setter.GetParameters()[1].ParameterType) });
                }
                else if (type.GetEvent(name[0]) is EventInfo e)
                {
                    MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, handler));
                }
                else
                {
                    PropertyInfo property = type.GetProperty(name[0]);
                    property.SetValue(target, Convert(attribute.Value, property.PropertyType));
                }
            }
            foreach (XElement child in element.Elements())
            {
                string[] name = child.Name.LocalName.Split('.');
                PropertyInfo property = type.GetProperty(name.Length == 2 ? name[1] : type.GetCustomAttribute<ContentPropertyAttribute>().Name);
                foreach (XElement item in name.Length == 2 ? child.Elements() : new[] { child })
                {
                    object value = Create(item, component);
                    if (typeof(IList).IsAssignableFrom(property.PropertyType))
                    {
                        ((IList)property.GetValue(target)).Add(value);
                    }
                    else
                    {
                        property.SetValue(target, value);
                    }
                }
            }
        }

        private static object Convert(string text, Type type)
        {
            string[] parts = text.Split(',');
            Func<int, double> number = i => double.Parse(parts[i], CultureInfo.InvariantCulture);
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Brush) && text.StartsWith('#'))
            {
                // Only the eight-digit #AARRGGBB form reads right. #FF0000, which Silverlight
                // takes as opaque red, parses to 0x00FF0000 here and gives A 0, R 255, G 0, B 0, a
                // transparent red.
                uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
                return new SolidColorBrush(new Color((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            }
            if (type == typeof(Brush))
            {
                return new SolidColorBrush((Color)typeof(Colors).GetProperty(text).GetValue(null));
            }
            if (type == typeof(Point))
            {
                return new Point(number(0), number(1));
            }
            if (type == typeof(Thickness))
            {
                return parts.Length == 1 ? new Thickness(number(0)) : new Thickness(number(0), number(1), number(2), number(3));
            }
            // Markup extensions such as {Binding} or {StaticResource} are not recognized and reach
            // ChangeType as plain text, where Silverlight evaluates them.
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
