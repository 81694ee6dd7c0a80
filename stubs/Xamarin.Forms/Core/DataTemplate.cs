// Stand-in for Xamarin.Forms, written from this project's calls: ElementTemplate, DataTemplate and DataTemplateSelector.
using System;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        readonly Func<object> _loadTemplate;

        internal ElementTemplate()
        {
        }

        internal ElementTemplate(Type type) : this(() => Activator.CreateInstance(type))
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
        }

        internal ElementTemplate(Func<object> loadTemplate)
        {
            _loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        public object CreateContent()
        {
            if (_loadTemplate == null)
                throw new InvalidOperationException("The template has no content to create.");
            return _loadTemplate();
        }
    }

    /// <summary>
    /// The DataTemplate in Xamarin.Forms also has SetBinding and SetValue to apply to the created
    /// content; this stub has neither.
    /// </summary>
    public class DataTemplate : ElementTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Type type) : base(type)
        {
        }

        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate)
        {
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector)
                throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }
}
