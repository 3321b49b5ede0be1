using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Markup;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace ixrinia.IDE
{
    /// <summary>
    /// Selects view templates based on type mappings
    /// </summary>
    public class ViewTemplateSelector : DataTemplateSelector
    {
        public IList Mappings
        {
            get { return m_Mappings; }
        }

        /// <summary>
        /// A DataTemplate keyed by the item type in resources takes precedence over the name
        /// mappings.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Assumes the container is a ContentPresenter; any other container makes element null
            // and the lookup throws.
            ContentPresenter element = container as ContentPresenter;
            DataTemplateKey dataTemplateKey = new DataTemplateKey(item.GetType());
            object resource = element.TryFindResource(dataTemplateKey);
            if ((resource != null) && (resource is DataTemplate))
            {
                return resource as DataTemplate;
            }
            System.Type viewType = this.GetViewType(item.GetType());
            if (null == viewType)
            {
                return this.CreateDefaultItemTemplate(item.GetType().Name);
            }
            DataTemplate template;
            // Generated templates are cached by view type name, so each XAML parse happens once
            // per view type.
            if (!this.m_DataTemplates.TryGetValue(viewType.Name, out template))
            {
                template = this.CreateItemTemplate(viewType.Name);
                this.m_DataTemplates[viewType.Name] = template;
            }
            return template;
        }
        

        /// <summary>
        /// Gets control type for the given view model type based
        /// on the configured mappings.
        /// </summary>
        /// <param name="viewModelType">Type of view model</param>
        /// <returns>Type of control.</returns>
        private System.Type GetViewType(System.Type viewModelType)
        {
            // Mappings are tried in order and the first replacement that resolves to a loadable
            // type wins, so order decides priority.
            foreach (ViewTemplateMapping mapping in this.Mappings)
            {
                // Rewrites the view model's assembly-qualified name; for example replacing
                // "ViewModel" with "View" turns a FooViewModel name into FooView.
                string typeName = viewModelType.AssemblyQualifiedName.Replace(mapping.Replace, mapping.With);
                System.Type controlType = System.Type.GetType(typeName, false);
                if (null != controlType)
                {
                    return controlType;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Creates an item template of the specified type.
        /// </summary>
        /// <param name="controlName">Type name of control to use for item template.</param>
        /// <returns>
        /// A new data template using the given control name.
        /// </returns>
        private DataTemplate CreateItemTemplate(string controlName)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<DataTemplate ");
            builder.AppendLine("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            builder.AppendLine("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            builder.AppendLine("xmlns:local='clr-namespace:ixrinia.IDE;assembly=ixrinia.IDE'> ");
            builder.AppendFormat("<local:{0} />", controlName);
            builder.AppendLine();
            builder.AppendLine("</DataTemplate>");

            StringReader stringReader = new StringReader(builder.ToString());
            XmlReader xmlReader = XmlReader.Create(stringReader);
            return XamlReader.Load(xmlReader) as DataTemplate;
        }

        /// <summary>
        /// Creates an item template for a matching view.
        /// </summary>
        /// <param name="invalidTypeName">Type name.</param>
        /// <returns>
        /// A data template having the error message.
        /// </returns>
        private DataTemplate CreateDefaultItemTemplate(string invalidTypeName)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<DataTemplate ");
            builder.AppendLine("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            builder.AppendLine("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            builder.AppendLine("xmlns:local='clr-namespace:ixrinia.IDE;assembly=ixrinia.IDE'> ");
            builder.AppendFormat("<Grid><TextBox Text=\"Cannot find view for type '{0}'.\" /></Grid>", invalidTypeName);
            builder.AppendLine();
            builder.AppendLine("</DataTemplate>");

            StringReader stringReader = new StringReader(builder.ToString());
            XmlReader xmlReader = XmlReader.Create(stringReader);
            return XamlReader.Load(xmlReader) as DataTemplate;
        }

        // Members
        private Dictionary<string, DataTemplate> m_DataTemplates = new Dictionary<string, DataTemplate>();
        private List<ViewTemplateMapping> m_Mappings = new List<ViewTemplateMapping>();
    }

    /// <summary>
    /// Encapsulates a mapping from a type name to a replacement to use for
    /// finding view names.
    /// </summary>
    public class ViewTemplateMapping
    {
        public string Replace { get; set; }
        public string With { get; set; }
    }
}
