/*
 * Picks the template for a notification's dismiss action. Any NotificationDataBindingDecorator
 * that is not an invitation gets the dropdown template. Invitations, a null item and objects of
 * any other type get the plain template.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.UserControls
{
    public class DismissActionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropdownTemplate { get; set; }
        public DataTemplate NoDropdownTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (null == item)
                return NoDropdownTemplate;

            NotificationDataBindingDecorator decorator = item as NotificationDataBindingDecorator;
            DataTemplate template = NoDropdownTemplate;
            if (decorator != null && !decorator.IsInvitation())
                template = DropdownTemplate;

            return template;
        }
    }
}
