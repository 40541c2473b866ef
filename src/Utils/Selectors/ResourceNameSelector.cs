/*
 * Picks a DataTemplate by using the item itself as a string key into the application resources,
 * but only for FrameworkElement containers. Otherwise, or when the key is missing, it defers to
 * the base selector. An entry under the key that is not a DataTemplate yields null.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetupLanbero.Utils.Selectors
{
    internal class ResourceNameSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement)
            {
                if (item is string name && Application.Current.Resources.Contains(name))
                {
                    return Application.Current.Resources[name] as DataTemplate;
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
