namespace Autodesk.SmartMonkey.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Interactivity;
    using System.Windows.Navigation;
    using Autodesk.SmartMonkey.Utility;

    /// <summary>
    /// the ParseHyperLink Behavior
    /// </summary>
    public class ParseHyperLinkBehavior : Behavior<RichTextBox>
    {
        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>Override this to hook up functionality to the AssociatedObject.</remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += this.OnRichTextBoxLoaded;
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>Override this to unhook functionality from the AssociatedObject.</remarks>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= this.OnRichTextBoxLoaded;
        }

        /// <summary>
        /// called when RichTextBox loaded
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">the parameter value</param>
        private void OnRichTextBoxLoaded(object sender, EventArgs e)
        {
            RichTextBox rtb = sender as RichTextBox;
            if (rtb == null)
            {
                return;
            }

            // This runs once on Loaded. When any link is found, the whole document is rebuilt from
            // its plain text as one paragraph, so existing formatting and block structure are
            // replaced.
            TextRange textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            string str = textRange.Text;
            MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(str, @"((http|ftp|https):\/\/|www\.)\S*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // With no matches, the document is left exactly as loaded.
            if (matches.Count > 0)
            {
                int lastIndex = 0;
                Paragraph newParagraph = new Paragraph();

                foreach (System.Text.RegularExpressions.Match m in matches)
                {
                    // The text between the previous match and this one is kept as a plain inline.
                    if (m.Index != lastIndex)
                    {
                        newParagraph.Inlines.Add(str.Substring(lastIndex, m.Index - lastIndex));
                    }

                    try
                    {
                        Hyperlink link = new Hyperlink();
                        link.NavigateUri = new Uri(m.Value.ToLower().StartsWith("www.") ? "http://" + m.Value : m.Value);
                        link.RequestNavigate += this.OnRequestNavigate;
                        link.Inlines.Add(new Run() { Text = m.Value });
                        newParagraph.Inlines.Add(link);
                    }
                    catch
                    {
                        newParagraph.Inlines.Add(m.Value);
                    }

                    lastIndex = m.Index + m.Length;
                }

                rtb.Document.Blocks.Clear();
                rtb.Document.Blocks.Add(newParagraph);
            }
        }

        /// <summary>
        /// to text pointer
        /// </summary>
        /// <param name="rtb">RichTextBox parameter</param>
        /// <param name="index">parameter index value</param>
        /// <returns>TextPointer instance</returns>
        private static TextPointer ToTextPointer(RichTextBox rtb, int index)
        {
            if (rtb == null || rtb.Document == null)
            {
                return null;
            }

            int idx = 0;
            TextPointer start = rtb.Document.ContentStart.GetNextContextPosition(LogicalDirection.Forward);
            if (start == null)
            {
                return null;
            }

            for (TextPointer curr = start.GetNextContextPosition(LogicalDirection.Forward); curr != null; curr = curr.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (curr.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string run = curr.GetTextInRun(LogicalDirection.Forward);
                    int strLen = run.Length;
                    if (idx + strLen >= index)
                    {
                        return curr.GetPositionAtOffset(index - idx);
                    }

                    idx += strLen;
                }
            }

            return null;
        }

        /// <summary>
        /// called when the link is clicked
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">the parameter value</param>
        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // This opens the link with the shell's default handler, and failures are only
                // logged. Handled is set either way, so the Hyperlink does no navigation of its
                // own.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri.Trim()));
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(ParseHyperLinkBehavior), ex.ToString(), ex);
            }

            e.Handled = true;
        }
    }
}
