/*
 * Builds a FormattedText from a FlowDocument so its text can be measured with each run's own font,
 * size, weight, brush and decorations; FitToContentWidthBehavior uses its width to set a
 * RichTextBox's MaxWidth. GetText and GetFormattedText walk the same run-and-paragraph sequence
 * and advance by the same lengths, so the formatting ranges line up with the built string.
 */
namespace Autodesk.SmartMonkey.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// The FlowDocument extension
    /// </summary>
    public static class FlowDocumentExtensions
    {
        /// <summary>
        /// Gets the runs and paragraphs .
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <returns>return the TextElement instance</returns>
        private static IEnumerable<TextElement> GetRunsAndParagraphs(FlowDocument doc)
        {
            // Stepping by context positions visits each element boundary, and a position whose
            // next symbol is an element end yields that element. Each Run and Paragraph therefore
            // comes out once, at its end, in document order, with runs before the paragraph
            // holding them. Other elements such as spans and line breaks are not yielded, though
            // runs inside spans are.
            TextPointer position = doc.ContentStart;
            while (position != null && position.CompareTo(doc.ContentEnd) <= 0)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    Run run = position.Parent as Run;
                    if (run != null)
                    {
                        yield return run;
                    }
                    else
                    {
                        Paragraph p = position.Parent as Paragraph;
                        if (p != null)
                        {
                            yield return p;
                        }
                    }
                }

                position = position.GetNextContextPosition(LogicalDirection.Forward);
            }
        }

        /// <summary>
        /// Gets the get formatted text.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <returns>the FormattedText object</returns>
        public static FormattedText GetFormattedText(this FlowDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            FormattedText formattedText = new FormattedText(
                GetText(doc),
                System.Globalization.CultureInfo.CurrentCulture,
                doc.FlowDirection,
                new Typeface(doc.FontFamily, doc.FontStyle, doc.FontWeight, doc.FontStretch),
                doc.FontSize,
                doc.Foreground);

            // pos is the character offset into the string from GetText: a run covers its text
            // length and a paragraph its newline. Example: a paragraph "ab" then a paragraph "c"
            // gives run 0 to 2, newline 2 to 4, run 4 to 5 and newline 5 to 7 with the
            // two-character Windows newline.
            int pos = 0;
            foreach (TextElement text in GetRunsAndParagraphs(doc))
            {
                var run = text as Run;
                if (run != null)
                {
                    int length = run.Text.Length;
                    formattedText.SetFontFamily(run.FontFamily, pos, length);
                    formattedText.SetFontStyle(run.FontStyle, pos, length);
                    formattedText.SetFontWeight(run.FontWeight, pos, length);
                    formattedText.SetFontSize(run.FontSize, pos, length);
                    formattedText.SetForegroundBrush(run.Foreground, pos, length);
                    formattedText.SetFontStretch(run.FontStretch, pos, length);
                    formattedText.SetTextDecorations(run.TextDecorations, pos, length);
                    pos += length;
                }
                else
                {
                    pos += Environment.NewLine.Length;
                }
            }

            return formattedText;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <returns>the text string</returns>
        private static string GetText(FlowDocument doc)
        {
            // Each paragraph end appends Environment.NewLine, so the string ends with a newline
            // whenever the document ends with a paragraph.
            StringBuilder sb = new StringBuilder();
            foreach (var text in GetRunsAndParagraphs(doc))
            {
                var run = text as Run;
                sb.Append(run == null ? Environment.NewLine : run.Text);
            }

            return sb.ToString();
        }
    }
}
