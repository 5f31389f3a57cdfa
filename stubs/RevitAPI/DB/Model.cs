// Stand-in for Revit's API (RevitAPI.dll): transactions, views, groups, assemblies, arrays and element edits, with only the
// members that the add-in calls. Revit itself is not rebuilt: edits that would change an element's geometry leave it as it is.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        Committed,
        RolledBack,
    }

    public class Transaction : IDisposable
    {
        public Transaction(Document document, string name) { }

        public TransactionStatus Status { get; private set; }

        /// <summary>
        /// Start, Commit and RollBack only set Status: nothing is checked and RollBack undoes no
        /// change, unlike Revit, which discards the transaction's edits.
        /// </summary>
        public TransactionStatus Start() => Status = TransactionStatus.Started;
        public TransactionStatus Commit() => Status = TransactionStatus.Committed;
        public TransactionStatus RollBack() => Status = TransactionStatus.RolledBack;
        /// <summary>
        /// In Revit, disposing an uncommitted transaction rolls it back; here it does nothing.
        /// </summary>
        public void Dispose() { }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public class OverrideGraphicSettings
    {
        public Color ProjectionLineColor { get; private set; }
        public int ProjectionLineWeight { get; private set; }
        public int SurfaceTransparency { get; private set; }

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            ProjectionLineColor = color;
            return this;
        }

        public OverrideGraphicSettings SetProjectionLineWeight(int weight)
        {
            ProjectionLineWeight = weight;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            SurfaceTransparency = transparency;
            return this;
        }
    }

    public class View : Element
    {
        private readonly Dictionary<ElementId, OverrideGraphicSettings> overrides = new Dictionary<ElementId, OverrideGraphicSettings>();

        public View(Document document) : base(document) { }

        public bool IsTemplate { get; set; }
        public bool CanBePrinted { get; set; } = true;

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings settings) => overrides[elementId] = settings;
    }

    public class ViewPlan : View
    {
        public ViewPlan(Document document, Level genLevel) : base(document)
        {
            GenLevel = genLevel;
        }

        public Level GenLevel { get; }
    }

    public class ElementSet { }

    public class GroupType : ElementType
    {
        public GroupType(Document document) : base(document) { }
    }

    public class Group : Element
    {
        private readonly List<ElementId> memberIds;

        public Group(Document document, GroupType groupType, ICollection<ElementId> memberIds) : base(document)
        {
            GroupType = groupType;
            this.memberIds = memberIds.ToList();
        }

        public GroupType GroupType { get; set; }

        public ICollection<ElementId> GetMemberIds() => memberIds;
    }

    public class AssemblyInstance : Element
    {
        private AssemblyInstance(Document document) : base(document) { }

        public static AssemblyInstance Create(Document document, ICollection<ElementId> memberIds, ElementId namingCategoryId) =>
            new AssemblyInstance(document) { Category = document.GetElement(memberIds.First())?.Category };
    }

    public enum ArrayAnchorMember
    {
        Second,
        Last,
    }

    public class LinearArray : Element
    {
        private LinearArray(Document document) : base(document) { }

        public int NumMembers { get; private set; }

        /// <summary>
        /// Unlike Revit, this stub makes no member copies: the view, element, translation and
        /// anchor are ignored, and only NumMembers is kept.
        /// </summary>
        public static LinearArray Create(Document document, View view, ElementId elementId, int count, XYZ translation, ArrayAnchorMember anchor) =>
            new LinearArray(document) { NumMembers = count };
    }

    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) { }

        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) { }

        /// <summary>Mirrors the elements in place (the add-in makes no mirrored copies, so there are no new ids); the stand-in leaves the geometry as it is.</summary>
        public static IList<ElementId> MirrorElements(Document document, ICollection<ElementId> elementIds, Plane plane, bool mirrorCopies) => new List<ElementId>();

        /// <summary>
        /// The translation is ignored here, while Revit moves the copy by it.
        /// </summary>
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementId, XYZ translation) =>
            new List<ElementId> { document.GetElement(elementId).Copy().Id };
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        private readonly DB.Document document;

        internal Document(DB.Document document)
        {
            this.document = document;
        }

        public Group NewGroup(ICollection<ElementId> memberIds) => new Group(document, new GroupType(document), memberIds);
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs { }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
        ReadOnly,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}
