// Stand-in for the CAD host's API: the print manager's range and its view sheet setting (the in-session
// set of views and sheets, the named view sheet sets, and the current one of them).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum PrintRange { Current, Visible, Select }

    public interface IViewSheetSet
    {
        ViewSet Views { get; set; }
    }

    /// <summary>A named set of views and sheets, stored in the document.</summary>
    public class ViewSheetSet : Element, IViewSheetSet
    {
        internal List<View> ViewList = new List<View>();

        internal ViewSheetSet(Document document, string name) : base(document, name) { }

        public ViewSet Views
        {
            get { return ViewSet.Of(ViewList); }
            set
            {
                List<View> old = ViewList;
                Document.Change(() => ViewList = old);
                ViewList = ViewSet.Of(value.Views).Views;
            }
        }
    }

    /// <summary>The views and sheets picked in this session, not saved under a name.</summary>
    public class InSessionViewSheetSet : IViewSheetSet
    {
        private readonly Document mDocument;
        private List<View> mViews = new List<View>();

        internal InSessionViewSheetSet(Document document) { mDocument = document; }

        public ViewSet Views
        {
            get { return ViewSet.Of(mViews); }
            set
            {
                List<View> old = mViews;
                mDocument.Change(() => mViews = old);
                mViews = ViewSet.Of(value.Views).Views;
            }
        }
    }

    public class PrintManager
    {
        private readonly Document mDocument;
        private readonly ViewSheetSetting mViewSheetSetting;
        private PrintRange mPrintRange = PrintRange.Current;

        internal PrintManager(Document document)
        {
            mDocument = document;
            mViewSheetSetting = new ViewSheetSetting(document);
        }

        public PrintRange PrintRange
        {
            get { return mPrintRange; }
            set
            {
                PrintRange old = mPrintRange;
                mDocument.Change(() => mPrintRange = old);
                mPrintRange = value;
            }
        }

        /// <summary>The view sheet setting, which is in use only while the print range is Select.</summary>
        public ViewSheetSetting ViewSheetSetting
        {
            get
            {
                if (mPrintRange != PrintRange.Select)
                {
                    throw new InvalidOperationException("The view sheet setting is in use only while the print range is Select.");
                }
                return mViewSheetSetting;
            }
        }
    }

    public class ViewSheetSetting
    {
        private readonly Document mDocument;
        private IViewSheetSet mCurrent;

        internal ViewSheetSetting(Document document)
        {
            mDocument = document;
            InSession = new InSessionViewSheetSet(document);
            mCurrent = InSession;
        }

        public InSessionViewSheetSet InSession { get; }

        public IViewSheetSet CurrentViewSheetSet
        {
            get { return mCurrent; }
            set
            {
                IViewSheetSet old = mCurrent;
                mDocument.Change(() => mCurrent = old);
                mCurrent = value;
            }
        }

        /// <summary>Saves the current set's views as a new named set, which becomes the current set.
        /// False when the name is blank or taken.</summary>
        public bool SaveAs(string newName)
        {
            if (!IsFreeName(newName)) return false;
            var set = mDocument.Create(new ViewSheetSet(mDocument, newName));
            set.ViewList = mCurrent.Views.Views;
            CurrentViewSheetSet = set;
            return true;
        }

        /// <summary>Renames the current named set. False when it is the in-session set or the name is blank or taken.</summary>
        public bool Rename(string newName)
        {
            var set = mCurrent as ViewSheetSet;
            if (set == null || !IsFreeName(newName)) return false;
            string old = set.Name;
            mDocument.Change(() => set.Name = old);
            set.Name = newName;
            return true;
        }

        /// <summary>Deletes the current named set; the in-session set becomes current.</summary>
        public bool Delete()
        {
            var set = mCurrent as ViewSheetSet;
            if (set == null) return false;
            mDocument.Delete(set);
            CurrentViewSheetSet = InSession;
            return true;
        }

        /// <summary>Saves the current named set as it now is.</summary>
        public bool Save()
        {
            mDocument.Change(() => { });
            return mCurrent is ViewSheetSet;
        }

        private bool IsFreeName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && !mDocument.Elements.OfType<ViewSheetSet>().Any(s => s.Name == name);
        }
    }
}
