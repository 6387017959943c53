namespace Autodesk.SmartMonkey.Utilities
{
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Interactivity;

    /// <summary>
    /// The ConvertToPlainText Behavior
    /// </summary>
    public class ConvertToPlainTextBehavior : Behavior<RichTextBox>
    {
        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>Override this to hook up functionality to the AssociatedObject.</remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            DataObject.AddPastingHandler(AssociatedObject, OnPaste);
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>Override this to unhook functionality from the AssociatedObject.</remarks>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            DataObject.RemovePastingHandler(AssociatedObject, OnPaste);
        }

        /// <summary>
        /// called when paste the text
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">the parameter value</param>
        private static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Only pastes that offer RTF are rewritten, and other formats paste unchanged. The RTF
            // is loaded into a scratch document, and the paste data is replaced by its plain text,
            // which drops all formatting.
            if (e.SourceDataObject.GetDataPresent(DataFormats.Rtf, true))
            {
                string text = e.SourceDataObject.GetData(DataFormats.Rtf) as string;
                FlowDocument fd = new FlowDocument();
                fd.SetValue(FlowDocument.TextAlignmentProperty, TextAlignment.Left);
                TextRange range = new TextRange(fd.ContentStart, fd.ContentEnd);

                if (range.CanLoad(DataFormats.Rtf) && !string.IsNullOrEmpty(text))
                {
                    byte[] textBytes = Encoding.ASCII.GetBytes(text);

                    using (MemoryStream stream = new MemoryStream(textBytes))
                    {
                        range.Load(stream, DataFormats.Rtf);
                    }
                }

                // If the RTF was empty or could not be loaded, the scratch range has no text, so
                // the paste inserts nothing.
                DataObject copyData = new DataObject();
                copyData.SetData(DataFormats.Text, range.Text);
                e.DataObject = copyData;
            }
        }
    }
}
