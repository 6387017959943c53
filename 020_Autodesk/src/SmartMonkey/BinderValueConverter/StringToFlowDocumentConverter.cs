/*
 * Writes message text into the RichTextBox passed as values[2] instead of producing a display
 * value, replacing the box's content with one paragraph. values[0] chooses plain text or
 * hyperlink-enriched text built from values[1]. Every path returns true, and failures are logged
 * as warnings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class StringToFlowDocumentConverter : MultiValueDontConvertbackConverter
	{
		public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				PopMessageContentType contentType = (PopMessageContentType)values[0];
				var textValue = values[1] as string;
				var richTextBox = values[2] as System.Windows.Controls.RichTextBox;

				// With no box or no text, the existing document is left as it was.
				if (richTextBox == null || string.IsNullOrEmpty(textValue))
				{
					return true;
				}

				Paragraph para = null;
				if (contentType == PopMessageContentType.Default)
				{
					para = new Paragraph();
					para.Inlines.Add(new Run(textValue));
				}
				else
				{
					para = UIUtility.GenerateTextWithHyperlink(textValue);
				}

				if (para == null)
				{
					return true;
				}

				// Clearing first stops repeated binding updates from stacking paragraphs in the
				// document.
				richTextBox.Document.Blocks.Clear();
				richTextBox.Document.Blocks.Add(para);

				return true;
			}
			catch (Exception exp)
			{
				LogUtilities.LogWarn(typeof(StringToFlowDocumentConverter), exp.ToString(), exp);

				return true;
			}
		}
	}
}
