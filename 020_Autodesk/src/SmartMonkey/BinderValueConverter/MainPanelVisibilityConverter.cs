/*
 * Shows a main panel only when it is the visible one. values[0] holds the name of the visible
 * PanelType and values[1] is this panel's type; the two are compared after the name is parsed.
 */
using System;
using System.Windows;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.ViewModels;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class MainPanelVisibilityConverter : MultiValueDontConvertbackConverter
	{
		public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var panelTypeString = values[0] as string;
			PanelType panelType = (PanelType)values[1];

			if (!string.IsNullOrWhiteSpace(panelTypeString))
			{
				// Parsing throws ArgumentException for names that are not PanelType members.
				PanelType currentVisiblePanelType = (PanelType)Enum.Parse(typeof(PanelType), panelTypeString);

				if (panelType == currentVisiblePanelType)
				{
					return Visibility.Visible;
				}
			}

			return Visibility.Collapsed;
		}
	}
}
