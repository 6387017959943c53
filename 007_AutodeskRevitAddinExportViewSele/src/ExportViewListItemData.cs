/*
 * Holds the display state of one view row and notifies listeners whenever a property is assigned.
 * Each setter stores the value in its backing field, then raises PropertyChanged with the
 * property's own name, which lets WPF bindings that use this object refresh. The name colour and
 * font weight start from the shared static defaults. Visible is the only property that stays
 * silent when it is assigned the value it already has.
 */
#region Namespaces
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

using Autodesk.Revit.DB;
#endregion

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    internal class ExportViewListItemData : INotifyPropertyChanged
    {
        /// <summary>
        /// These shared statics are public and can be reassigned. The instance field initializers
        /// below read them when each item is constructed, so a change only affects items created
        /// after it.
        /// </summary>
        public static Brush _defaultViewNameColor = Brushes.Blue;
        public static Brush _activeViewNameColor = Brushes.Black;
        /// <summary>
        /// OpenType weight 400 is Normal and 800 is ExtraBold, so the active view name appears
        /// bolder than the others.
        /// </summary>
        public static FontWeight _defaultViewNameFontWeight = FontWeight.FromOpenTypeWeight(400);
        public static FontWeight _activeViewNameFontWeight = FontWeight.FromOpenTypeWeight(800);

        private string mTypeIconUri         = string.Empty;
        private string mViewName            = string.Empty;
        private Brush  mViewNameColor       = _defaultViewNameColor;
        private FontWeight mViewNameFontWeight = _defaultViewNameFontWeight;

        private ViewType mViewType;
        private bool     mIncluded;
        private ElementId mId;
        private View mView;
        private bool mVisible;
        private bool mModifiable;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising the event with no subscribers does nothing. The string passed in must match the
        /// property name exactly, or bound targets will not update.
        /// </summary>
        private void EmitPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
      
        /// <summary>
        /// Every assignment raises the event, even when the value is unchanged.
        /// </summary>
        public bool Included
        {
            set
            {
                mIncluded = value;
                EmitPropertyChanged("Included");
            }
            get
            {
                return mIncluded;
            }
        }

        public String TypeIconUri
        {
            set
            {
                mTypeIconUri = value;
                EmitPropertyChanged("TypeIconUri");
            }
            get
            {
                return mTypeIconUri;
            }
        }

        public string ViewName
        {
            set
            {
                mViewName = value;
                EmitPropertyChanged("ViewName");
            }
            get
            {
                return mViewName;
            }
        }

        public Brush ViewNameColor
        {
            set
            {
                mViewNameColor = value;
                EmitPropertyChanged("ViewNameColor");
            }
            get
            {
                return mViewNameColor;
            }
        }

        public FontWeight ViewNameFontWeight
        {
            set
            {
                mViewNameFontWeight = value;
                EmitPropertyChanged("ViewNameFontWeight");
            }
            get
            {
                return mViewNameFontWeight;
            }
        }
        
        public ElementId Id
        {
            set
            {
                mId = value;
                EmitPropertyChanged("Id");
            }
            get
            {
                return mId;
            }
        }

        public View View
        {
            set
            {
                mView = value;
                EmitPropertyChanged("View");
            }
            get
            {
                return mView;
            }
        }

        public bool Visible
        {
            set
            {
                // Returning early when the value is unchanged means repeated assignments raise no
                // notification.
                if (mVisible == value)
                    return;
                mVisible = value;
                EmitPropertyChanged("Visible");
            }
            get
            {
                return mVisible;
            }
        }

        public ViewType ViewType
        {
            set
            {
                mViewType = value;
                EmitPropertyChanged("ViewType");
            }
            get
            {
                return mViewType;
            }
        }

        public bool Modifiable
        {
            set
            {
                mModifiable = value;
                EmitPropertyChanged("Modifiable");
            }
            get
            {
                return mModifiable;
            }
        }
    }
}
