/*
 * Selects a DataTemplate by reading the item's string property named by ViewMemeberPath and using
 * its value as a resource key. The key is looked up first in the selector's own Resources, then in
 * the container and its logical parents, and finally in the application resources. The base
 * selector is used when the item is null, the property is missing or not a string, or no lookup
 * finds anything.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SetupLanbero.Utils.Selectors
{
    public class ViewMemberPathSelector : DataTemplateSelector
    {
        /// <summary>
        /// Name of a public property on the bound item; that property's string value becomes the
        /// template key.
        /// </summary>
        public string ViewMemeberPath { get; set; }
        public ResourceDictionary Resources { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var frameworkElement = container as FrameworkElement;

            if (item != null)
            {
                var resource = GetResourceName(item);

                if (!string.IsNullOrEmpty(resource))
                {
                    // An entry here that is not a DataTemplate is skipped, and the search
                    // continues with the element tree.
                    if (Resources != null && Resources.Contains(resource))
                    {
                        var template = Resources[resource] as DataTemplate;

                        if (template != null)
                        {
                            return template;
                        }
                    }

                    if (frameworkElement != null)
                    {
                        var template = FindDataTemplate(resource, frameworkElement);

                        if (template != null)
                        {
                            return template;
                        }
                    }

                    // Unlike the earlier steps, a non-DataTemplate entry here returns null instead
                    // of falling back to the base selector.
                    if (Application.Current.Resources.Contains(resource))
                    {
                        return Application.Current.Resources[resource] as DataTemplate;
                    }
                }
            }

            return base.SelectTemplate(item, container);
        }

        /// <summary>
        /// Returns null when the property is absent or its value is not a string; a null
        /// ViewMemeberPath makes GetProperty throw.
        /// </summary>
        private string GetResourceName(object item)
        {
            var propertyInfo = item.GetType().GetProperty(ViewMemeberPath);

            if (propertyInfo != null)
            {
                return propertyInfo.GetValue(item) as string;
            }

            return null;
        }

        /// <summary>
        /// Walks up the logical tree through Parent as long as each parent is a FrameworkElement,
        /// and stops at the first element holding the name. A non-DataTemplate entry found there
        /// ends the walk with null.
        /// </summary>
        private DataTemplate FindDataTemplate(string name, FrameworkElement element)
        {
            if (element.Resources.Contains(name))
            {
                return element.Resources[name] as DataTemplate;
            }

            if (element.Parent != null)
            {
                if (element.Parent is FrameworkElement frameworkElement)
                {
                    return FindDataTemplate(name, frameworkElement);
                }
            }

            return null;
        }
    }
}
