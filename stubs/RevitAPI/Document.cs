// Stand-in for the CAD host's API: documents and the elements they hold, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        internal readonly List<Element> Elements = new List<Element>();
        internal Transaction OpenTransaction;
        internal TransactionGroup OpenGroup;
        private int mNextId = 1;
        private ModelPath mCentralPath;

        internal Document(Application application, string title, bool isFamilyDocument)
        {
            Application = application;
            Title = title;
            IsFamilyDocument = isFamilyDocument;
            ProjectInformation = Add(new ProjectInfo(this));
            PrintManager = new PrintManager(this);
        }

        public Application Application { get; }
        public string Title { get; }
        public bool IsFamilyDocument { get; }
        public ProjectInfo ProjectInformation { get; }
        public PrintManager PrintManager { get; }
        public View ActiveView { get; private set; }

        public ModelPath GetWorksharingCentralModelPath() { return mCentralPath; }

        /// <summary>Host side: the user synchronises the document with its central model, with a comment.</summary>
        public void SynchronizeWithCentral(string comments)
        {
            Application.RaiseDocumentSynchronizedWithCentral(this, comments);
        }

        internal ElementId NextId() { return new ElementId(mNextId++); }

        internal T Add<T>(T element) where T : Element
        {
            Elements.Add(element);
            return element;
        }

        /// <summary>Adds an element an add-in creates: a change, so only inside a transaction.</summary>
        internal T Create<T>(T element) where T : Element
        {
            Change(() => Elements.Remove(element));
            return Add(element);
        }

        internal void Delete(Element element)
        {
            int index = Elements.IndexOf(element);
            Change(() => Elements.Insert(index, element));
            Elements.RemoveAt(index);
        }

        /// <summary>Every change goes through here: it throws outside a started transaction, and
        /// records how to undo the change for a roll back.</summary>
        internal void Change(Action undo)
        {
            if (OpenTransaction == null)
            {
                throw new InvalidOperationException("The document can't be modified outside a started transaction.");
            }
            OpenTransaction.Undo.Add(undo);
        }

        internal void Load(string kind, string name, string views)
        {
            if (kind == "ViewSheetSet")
            {
                var set = Add(new ViewSheetSet(this, name));
                foreach (string viewName in views.Split(';'))
                {
                    View view = Elements.OfType<View>().FirstOrDefault(v => v.Name == viewName.Trim());
                    if (view != null) set.ViewList.Add(view);
                }
            }
            else if (kind == "Central")
            {
                string[] ids = (views + ";").Split(';');
                mCentralPath = new ModelPath(name, ids[0].Length > 0 ? new Guid(ids[0]) : Guid.Empty, ids[1].Length > 0 ? new Guid(ids[1]) : Guid.Empty);
            }
            else
            {
                var view = Add(new View(this, name, (ViewType)Enum.Parse(typeof(ViewType), kind)));
                if (ActiveView == null) ActiveView = view;
            }
        }
    }

    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }

        public int IntegerValue { get; }

        public override bool Equals(object obj) { return obj is ElementId other && other.IntegerValue == IntegerValue; }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(); }
    }

    public class Element
    {
        private readonly Dictionary<Guid, Entity> mEntities = new Dictionary<Guid, Entity>();

        internal Element(Document document, string name)
        {
            Document = document;
            Id = document.NextId();
            Name = name;
        }

        public Document Document { get; }
        public ElementId Id { get; }
        public string Name { get; internal set; }

        /// <summary>The element's entity of the schema, or an invalid entity when it has none.</summary>
        public Entity GetEntity(Schema schema)
        {
            Entity entity;
            // A null schema gives an invalid entity, and read access is not checked here; Revit
            // throws on a null schema and when the schema's read access excludes the calling
            // add-in.
            return schema != null && mEntities.TryGetValue(schema.GUID, out entity) ? new Entity(entity) : new Entity();
        }

        /// <summary>Stores the entity, replacing the element's entity of that schema. A vendor schema
        /// can be written only by an add-in of its vendor.</summary>
        public void SetEntity(Entity entity)
        {
            Schema schema = entity.Schema;
            // Only vendor-level write access is checked here; a schema limited to one application
            // can be written by any add-in, which Revit refuses.
            if (schema.WriteAccessLevel == AccessLevel.Vendor && schema.VendorId != Document.Application.ActiveAddInVendorId)
            {
                throw new InvalidOperationException("Vendor '" + Document.Application.ActiveAddInVendorId + "' may not write schema " + schema.SchemaName + ".");
            }
            Entity old;
            mEntities.TryGetValue(schema.GUID, out old);
            Document.Change(() => { if (old == null) mEntities.Remove(schema.GUID); else mEntities[schema.GUID] = old; });
            mEntities[schema.GUID] = new Entity(entity);
        }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document, "Project Information") { }
    }

    public enum ViewType { FloorPlan, CeilingPlan, Elevation, Section, ThreeD, Schedule, DrawingSheet }

    public class View : Element
    {
        internal View(Document document, string name, ViewType viewType) : base(document, name) { ViewType = viewType; }

        public ViewType ViewType { get; }
    }

    public class ViewSet : IEnumerable
    {
        internal readonly List<View> Views = new List<View>();

        public int Size { get { return Views.Count; } }

        public bool Insert(View view)
        {
            if (Views.Contains(view)) return false;
            Views.Add(view);
            return true;
        }

        public ViewSetIterator ForwardIterator() { return new ViewSetIterator(Views.GetEnumerator()); }

        public IEnumerator GetEnumerator() { return Views.GetEnumerator(); }

        internal static ViewSet Of(IEnumerable<View> views)
        {
            var set = new ViewSet();
            set.Views.AddRange(views);
            return set;
        }
    }

    public class ViewSetIterator
    {
        private readonly IEnumerator mEnumerator;

        internal ViewSetIterator(IEnumerator enumerator) { mEnumerator = enumerator; }

        public object Current { get { return mEnumerator.Current; } }

        public bool MoveNext() { return mEnumerator.MoveNext(); }
    }

    public class FilteredElementCollector
    {
        private readonly Document mDocument;
        private Type mClass = typeof(Element);

        public FilteredElementCollector(Document document) { mDocument = document; }

        /// <summary>Keeps the elements of the class or a class derived from it.</summary>
        public FilteredElementCollector OfClass(Type type)
        {
            // A second OfClass replaces the class in this stub, whereas Revit's collector applies
            // each filter in turn and keeps only elements that pass all of them.
            mClass = type;
            return this;
        }

        public FilteredElementIterator GetElementIterator()
        {
            // With no OfClass call, every element is yielded here; Revit refuses to iterate a
            // collector that has no filter applied.
            return new FilteredElementIterator(mDocument.Elements.Where(e => mClass.IsInstanceOfType(e)).ToList().GetEnumerator());
        }
    }

    public class FilteredElementIterator
    {
        private IEnumerator<Element> mEnumerator;

        internal FilteredElementIterator(IEnumerator<Element> enumerator) { mEnumerator = enumerator; }

        public Element Current { get { return mEnumerator.Current; } }

        public bool MoveNext() { return mEnumerator.MoveNext(); }
    }

    /// <summary>The elements selected when a command runs; none here.</summary>
    public class ElementSet { }

    /// <summary>The categories selected when a command's availability is asked; none here.</summary>
    public class CategorySet { }

    public class ModelPath
    {
        private readonly string mPath;

        private readonly Guid mProjectGuid;
        private readonly Guid mModelGuid;

        internal ModelPath(string path, Guid projectGuid, Guid modelGuid)
        {
            mPath = path;
            mProjectGuid = projectGuid;
            mModelGuid = modelGuid;
        }

        public bool CloudPath { get { return mPath.StartsWith("cloud://", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>A cloud model's project and model ids (empty when the document file gives none).</summary>
        public Guid GetProjectGUID() { return mProjectGuid; }

        public Guid GetModelGUID() { return mModelGuid; }

        public override string ToString() { return mPath; }
    }

    public class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public static class NamingUtils
    {
        /// <summary>A name is valid when it is not blank and holds none of the characters kept out of names.</summary>
        public static bool IsValidName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(@"\:{}[]|;<>?`~".ToCharArray()) < 0;
        }
    }
}
