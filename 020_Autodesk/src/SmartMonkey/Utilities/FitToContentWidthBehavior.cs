namespace Autodesk.SmartMonkey.Utilities
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    /// <summary>
    /// The FitToContentWidth behavior
    /// </summary>
    public class FitToContentWidthBehavior : Behavior<RichTextBox>
    {
        /// <summary>
        /// The Padding for document
        /// </summary>
        private static readonly double Document_Page_Padding = 6d;

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>Override this to hook up functionality to the AssociatedObject.</remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>Override this to unhook functionality from the AssociatedObject.</remarks>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= this.OnLoaded;
        }

        /// <summary>
        /// called when the RichTextBox loaded
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">the parameter value</param>
        private void OnLoaded(object sender, System.EventArgs e)
        {
            RichTextBox rtb = sender as RichTextBox;
            if (rtb != null)
            {
                // The allowance is the fixed document padding on both sides plus the box's own
                // horizontal padding. With Padding 4 on the left and right, this gives 6*2 + 4 + 4
                // = 20.
                double extendSpace = FitToContentWidthBehavior.Document_Page_Padding * 2 + rtb.Padding.Left + rtb.Padding.Right;
                // This is set once on Loaded, so the cap reflects the content at that moment.
                // Trailing spaces count toward the width.
                rtb.MaxWidth = rtb.Document.GetFormattedText().WidthIncludingTrailingWhitespace + extendSpace;
            }
        }
    }
}
