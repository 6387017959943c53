/*
 * Chooses the header tab icon for one panel. values[0] names the panel this icon belongs to and
 * values[1] is the panel currently shown, and the selected variant is used only when they match.
 * The chosen path is loaded through the shared head image cache; IO failures are logged and leave
 * the target unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using Autodesk.SmartMonkey.DBAPI;
using System.IO;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class HeaderIconConverter : MultiValueDontConvertbackConverter
	{
		public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var targetPanelTypeString = values[0] as string;
			// values[1] must be a boxed PanelType, because any other value makes this cast throw.
			PanelType panelType = (PanelType)values[1];

			//Image icon, default as project icon
			string imagePath = "../Resources/Header/project_selected.png";

			if (!string.IsNullOrWhiteSpace(targetPanelTypeString))
			{
				//Get target panel type which means the path to be binded
				PanelType targetPanelType = (PanelType)Enum.Parse(typeof(PanelType), targetPanelTypeString);

				switch (targetPanelType)
				{
					case PanelType.ProjectPanel:
						{
							// For example, with target ProjectPanel and current ContactPanel this
							// picks project.png, not the selected variant.
							imagePath = panelType == PanelType.ProjectPanel ? "../Resources/Header/project_selected.png" : "../Resources/Header/project.png";
							break;
						}
					case PanelType.ContactPanel:
						{
							imagePath = panelType == PanelType.ContactPanel ? "../Resources/Header/contact_selected.png" : "../Resources/Header/contact.png";
							break;
						}
					case PanelType.MessagePanel:
						{
							imagePath = panelType == PanelType.MessagePanel ? "../Resources/Header/message_selected.png" : "../Resources/Header/message.png";
							break;
						}
					case PanelType.TimelinePanel:
						{
							imagePath = panelType == PanelType.TimelinePanel ? "../Resources/Header/timeline_selected.png" : "../Resources/Header/timeline.png";
							break;
						}
					default:
						break;
				}
			}
            try
            {
                return HeadImageCache.GetHeadImage(imagePath);
            }
            catch (IOException exception)
            {
                LogUtilities.LogWarn(this, exception.Message, exception);
                return Binding.DoNothing;
            }
		}
	}
}
