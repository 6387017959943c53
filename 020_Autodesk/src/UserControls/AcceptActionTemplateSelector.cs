/*
 * Picks the template for a notification's accept action. Only a NotificationDataBindingDecorator
 * whose Type is ThisFileUploaded gets the dropdown template. A null item, any other notification
 * type, and any object that fails the cast all get the plain template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.SmartMonkey.DBAPI;
using SmartMonkey.Common;

namespace Autodesk.UserControls
{
    public class AcceptActionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropdownTemplate { get; set; }
        public DataTemplate NoDropdownTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (null == item)
                return NoDropdownTemplate;

            NotificationDataBindingDecorator decorator = item as NotificationDataBindingDecorator;
            DataTemplate template = NoDropdownTemplate;
            if (decorator != null && (global::SmartMonkey.Common.NotificationType.ThisFileUploaded == decorator.Type))
                template = DropdownTemplate;

            return template;
        }
    }
}
