/*
 * Chooses a button template for a popup message from the bound PopMessageType. YesNo gets
 * YesNoTemplate, while null, OK and any other value all get OKTemplate.
 */
namespace Autodesk.SmartMonkey
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Override to the DataTemplateSelector.
    /// </summary>
    public class MessageActionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OKTemplate{get; set;}

        public DataTemplate YesNoTemplate { get; set; }
    
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return this.OKTemplate;
            }

            // A non-null item must unbox to PopMessageType; otherwise this cast throws.
            PopMessageType selectType = (PopMessageType)item;
            DataTemplate template = null;
            switch (selectType)
            {
                case PopMessageType.OK:
                    template = OKTemplate;
                    break;
                case PopMessageType.YesNo:
                    template = YesNoTemplate;
                    break;
                // Values that are neither OK nor YesNo, such as an undefined number cast to the
                // enum, also fall back to OKTemplate.
                default:
                    template = OKTemplate;
                    break;
            }

            return template;
        }
    }
}
