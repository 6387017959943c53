namespace Autodesk.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.SmartMonkey.DBAPI;

    /// <summary>
    /// class MessageTemplateSelector
    /// </summary>
    public class MessageTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets my message template
        /// </summary>
        public DataTemplate MyMessageTemplate { get; set; }

        /// <summary>
        /// Gets or sets other message template
        /// </summary>
        public DataTemplate OtherMessageTemplate { get; set; }

        /// <summary>
        /// SelectTemplate
        /// </summary>
        /// <param name="item">item param</param>
        /// <param name="container">container param</param>
        /// <returns>DataTemplate instance</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Anything that cannot be matched to the current user falls back to the other-party
            // layout. Only a positive sender match shows the own-message template.
            if (item == null)
            {
                return this.OtherMessageTemplate;
            }

            var message = item as TalkMessageDecoratorBase;
            if (message == null || string.IsNullOrEmpty(message.FromUserId))
            {
                return this.OtherMessageTemplate;
            }

            // This is plain string equality, so ids that differ only in case or formatting get the
            // other-party layout.
            if (message.FromUserId == UserService.GetCurrentUserId())
            {
                return this.MyMessageTemplate;
            }

            return this.OtherMessageTemplate;
        }
    }
}
