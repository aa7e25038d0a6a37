// Stand-in for Grasshopper (not the real SDK): documents, document objects and their attributes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Special;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Imitates the Grasshopper document model: a server holds documents, each document keeps its
    /// objects in drawing order and raises ObjectsAdded when one is inserted, and each object owns
    /// attributes whose Bounds follow their Pivot.
    /// </summary>
    [Flags]
    public enum GH_Exposure { hidden = -1, primary = 2 }

    public enum GH_ParamAccess { item }

    public enum GH_SolutionPhase { Blank, Computing, Computed }

    public abstract class GH_AssemblyInfo
    {
        protected GH_AssemblyInfo() { }

        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }

    public static class GH_FontServer
    {
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8.25f);
    }

    public class GH_DocumentServer
    {
        private readonly List<GH_Document> _documents = new List<GH_Document>();

        public delegate void DocumentAddedEventHandler(GH_DocumentServer sender, GH_Document doc);

        public event DocumentAddedEventHandler DocumentAdded;

        public int DocumentCount => _documents.Count;

        public GH_Document this[int index] => _documents[index];

        public void AddDocument(GH_Document doc)
        {
            _documents.Add(doc);
            DocumentAdded?.Invoke(this, doc);
        }
    }

    public class GH_DocObjectEventArgs : EventArgs
    {
        public GH_DocObjectEventArgs(IList<IGH_DocumentObject> objects)
        {
            Objects = new ReadOnlyCollection<IGH_DocumentObject>(objects);
        }

        public ReadOnlyCollection<IGH_DocumentObject> Objects { get; }
    }

    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();

        public delegate void ObjectsAddedEventHandler(object sender, GH_DocObjectEventArgs e);
        public delegate void ObjectsDeletedEventHandler(object sender, GH_DocObjectEventArgs e);

        public event ObjectsAddedEventHandler ObjectsAdded;
#pragma warning disable CS0067 // nothing deletes objects in the stand-in
        public event ObjectsDeletedEventHandler ObjectsDeleted;
#pragma warning restore CS0067

        /// <summary>All objects, bottom to top in drawing order.</summary>
        public IList<IGH_DocumentObject> Objects => _objects.AsReadOnly();

        public List<IGH_DocumentObject> SelectedObjects() => _objects.Where(o => o.Attributes.Selected).ToList();

        /// <summary>Inserts the object at index (appends when out of range) and raises ObjectsAdded.</summary>
        public bool AddObject(IGH_DocumentObject docObject, bool update, int index = int.MaxValue)
        {
            if (docObject == null || _objects.Contains(docObject))
                return false;
            _objects.Insert(Math.Max(0, Math.Min(index, _objects.Count)), docObject);
            if (docObject is GH_DocumentObject owned)
                owned.m_document = this;
            docObject.Attributes.PerformLayout();
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(new[] { docObject }));
            return true;
        }

        /// <summary>The topmost object at a canvas point: other objects before the groups behind them.</summary>
        public IGH_Attributes FindAttribute(PointF pt, bool topLevelOnly) =>
            Enumerable.Reverse(_objects).OrderBy(o => o is GH_Group).Select(o => o.Attributes)
                .FirstOrDefault(a => a.Bounds.Contains(pt));
    }

    public interface IGH_DocumentObject
    {
        string Name { get; }
        string NickName { get; set; }
        Guid InstanceGuid { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        Guid RecordUndoEvent(string undoName);
        bool AppendMenuItems(ToolStripDropDown menu);
        void ExpireSolution(bool recompute);
    }

    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
    }

    /// <summary>Plain attributes: Bounds placed at Pivot, keeping their size.</summary>
    public class GH_Attributes<T> : IGH_Attributes where T : class, IGH_DocumentObject
    {
        private PointF _pivot;

        public GH_Attributes(T owner) => Owner = owner;

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public virtual RectangleF Bounds { get; set; }
        public bool Selected { get; set; }

        public PointF Pivot
        {
            get => _pivot;
            set
            {
                _pivot = value;
                PerformLayout();
            }
        }

        public void PerformLayout() => Layout();

        protected virtual void Layout() => Bounds = new RectangleF(Pivot, Bounds.Size);

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) => Render(canvas, canvas.Graphics, channel);

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        internal GH_Document m_document;
        protected IGH_Attributes m_attributes;

        /// <summary>
        /// The description, category and subCategory arguments are dropped in this stub, whereas
        /// Grasshopper keeps them as the object's Description, Category and SubCategory.
        /// </summary>
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            CreateAttributes();
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public Guid InstanceGuid { get; } = Guid.NewGuid();

        public IGH_Attributes Attributes
        {
            get => m_attributes;
            set => m_attributes = value;
        }

        public virtual void CreateAttributes() => m_attributes = new GH_Attributes<IGH_DocumentObject>(this);

        public GH_Document OnPingDocument() => m_document;

        /// <summary>The stand-in keeps no undo history.</summary>
        public Guid RecordUndoEvent(string undoName) => Guid.NewGuid();

        /// <summary>The object's own menu items: one item with its name.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            menu.Items.Add(new ToolStripMenuItem(Name));
            return true;
        }

        /// <summary>With recompute the canvas is redrawn, as after a new solution.</summary>
        public virtual void ExpireSolution(bool recompute)
        {
            if (recompute)
                Instances.ActiveCanvas?.Invalidate();
        }
    }
}
