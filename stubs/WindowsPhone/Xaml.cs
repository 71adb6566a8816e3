// Part of the stand-in for the Windows Phone 8 SDK: reads a page's embedded XAML at run time and
// builds its tree on the page, as Application.LoadComponent does on the phone. What a stand-in type
// lacks (layout, fonts, resources, attached properties) is passed over.
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows
{
    internal static class Xaml
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static void Load(object component, Uri resourceLocator)
        {
            Build(component, Read(resourceLocator), component);
        }

        /// <summary>
        /// The class that the x:Class of a XAML file names.
        /// </summary>
        internal static Type ClassOf(Uri resourceLocator)
        {
            string name = (string)Read(resourceLocator).Attribute(X + "Class");
            return Loaded().Select(assembly => assembly.GetType(name)).First(type => type != null);
        }

        // Each XAML file is embedded under its file name in the assembly of its class.
        private static XElement Read(Uri resourceLocator)
        {
            string file = resourceLocator.OriginalString.Split('/').Last();
            foreach (Assembly assembly in Loaded())
            {
                using (Stream stream = assembly.GetManifestResourceStream(file))
                {
                    if (stream != null)
                        return XElement.Load(stream);
                }
            }
            throw new FileNotFoundException("No XAML file " + file, file);
        }

        private static Assembly[] Loaded()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic).ToArray();
        }

        private static Type TypeOf(XName name)
        {
            if (name.NamespaceName == Presentation)
                return typeof(Xaml).Assembly.GetExportedTypes().FirstOrDefault(type => type.Name == name.LocalName && type.Namespace.StartsWith("System.Windows"));
            string space = name.NamespaceName.Replace("clr-namespace:", "").Split(';')[0];
            return Loaded().Select(assembly => assembly.GetType(space + "." + name.LocalName)).FirstOrDefault(type => type != null);
        }

        private static void Build(object target, XElement element, object component)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                    ((FrameworkElement)component).RegisterName(attribute.Value, target);
                }
                else if (attribute.Name.Namespace == XNamespace.None && !name.Contains('.') && !attribute.Value.StartsWith("{"))
                {
                    // Only properties that accept a string are set, and markup extensions such as
                    // {Binding} are skipped; the Windows Phone XAML parser converts the text to
                    // the property's type (an enum, number or brush) and evaluates those
                    // extensions.
                    EventInfo handled = target.GetType().GetEvent(name);
                    PropertyInfo property = target.GetType().GetProperty(name);
                    if (handled != null)
                        handled.AddEventHandler(target, Delegate.CreateDelegate(handled.EventHandlerType, component, attribute.Value));
                    else if (property != null && property.CanWrite && property.PropertyType.IsAssignableFrom(typeof(string)))
                        property.SetValue(target, attribute.Value);
                }
            }

            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    // A property element such as Application.ApplicationLifetimeObjects.
                    var list = target.GetType().GetProperty(child.Name.LocalName.Split('.')[1])?.GetValue(target) as IList;
                    foreach (XElement item in list == null ? Enumerable.Empty<XElement>() : child.Elements())
                        list.Add(Create(item, component));
                    continue;
                }

                object made = Create(child, component);
                if (made is FrameworkElement madeElement)
                    madeElement.Parent = (DependencyObject)target;
                if (target is Panel panel)
                    panel.Children.Add((UIElement)made);
                else if (target is Pivot pivot)
                    pivot.Items.Add(made);
                else if (target is ContentControl control)
                    control.Content = made;
            }
        }

        private static object Create(XElement element, object component)
        {
            // An element whose type is found nowhere gives a null type here, so
            // Activator.CreateInstance throws ArgumentNullException, where the phone's parser
            // raises a XamlParseException.
            object made = Activator.CreateInstance(TypeOf(element.Name));
            Build(made, element, component);
            return made;
        }
    }
}
