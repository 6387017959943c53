using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// This static class provides handy stuffs.
    /// </summary>
    internal static class ExportViewUtility
    {
        /// <summary>
        /// The vendor id of this addin.
        /// </summary>
        public static string VendorId
        {
            // Must match the vendor id in the add-in manifest, since the schema restricts writing
            // to this vendor.
            get { return "ADSK"; }
        }

        /// <summary>
        /// Shortcut to produce a pack location of icon file.
        /// </summary>
        /// <param name="iconName">icon's file name</param>
        /// <returns>pack location of the icon</returns>
        public static string ProduceIconUri(string iconName)
        {
            var assembly = Assembly.GetExecutingAssembly().GetName();
            // The assembly name is needed because the hosting application is Revit, not this
            // assembly. For example, iconName "a.png" gives
            // ".../;component/Resources/Icons/a.png", which must be built as a Resource.
            var path = "pack://application:,,,/" + assembly.Name + ";component/Resources/Icons/" + iconName;

            return path;
        }

        /// <summary>
        /// Converts Icon with BitmapSource.
        /// </summary>
        /// <param name="icon">Target Icon to convert.</param>
        /// <returns>Not null, if sucessfully converted.</returns>
        public static ImageSource Convert(System.Drawing.Icon icon)
        {
            if (icon == null)
            {
                return null;
            }

            // Int32Rect.Empty takes the whole icon. The icon and its handle stay owned by the
            // caller.
            var result = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            return result;
        }

        /// <summary>
        /// Get the list of ViewSheetSets in the document.
        /// </summary>
        public static List<ViewSheetSet> GetViewSheetSetList(Document doc)
        {
            var list = new List<ViewSheetSet>();

            if (doc == null)
            {
                // A null document yields an empty list, never null.
                return list;
            }

            var selector = new FilteredElementCollector(doc);
            var itor = selector.OfClass(typeof(ViewSheetSet)).GetElementIterator();

            while (itor.MoveNext())
            {
                var vss = itor.Current as ViewSheetSet;
                if (vss != null)
                {
                    list.Add(vss);
                }
            }

            return list;
        }
    }
}
