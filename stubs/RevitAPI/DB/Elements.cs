// Stand-in for Revit's API (RevitAPI.dll): the document and its elements, with only the members that Chonk's code calls.
// Elements are made with plain constructors, which add them to their document; they hold what they are given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory : long
    {
        OST_GenericModel = -2000100,
        OST_Walls = -2000101,
        OST_Floors = -2000102,
        OST_Rooms = -2000103,
        OST_RoomSeparationLines = -2000104,
        OST_Levels = -2000105,
    }

    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public static ElementId InvalidElementId => new ElementId(-1);

        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => Value.ToString();
    }

    public class Category
    {
        public Category(BuiltInCategory builtInCategory)
        {
            Id = new ElementId((long)builtInCategory);
        }

        public ElementId Id { get; }
    }

    public class Document
    {
        private readonly Dictionary<ElementId, Element> elements = new Dictionary<ElementId, Element>();
        private long nextId = 1;

        public Document()
        {
            Create = new Creation.Document(this);
        }

        public Creation.Document Create { get; }
        public View ActiveView { get; set; }

        internal IEnumerable<Element> Elements => elements.Values;

        internal ElementId Add(Element element)
        {
            var id = new ElementId(nextId++);
            elements.Add(id, element);
            return id;
        }

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id, out var element) ? element : null;

        /// <summary>
        /// Unlike Revit, which also deletes dependent elements, throws for an id not in the
        /// document and needs an open transaction, this stub removes only the given element and
        /// gives an empty list for an unknown id.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId id) => elements.Remove(id) ? new List<ElementId> { id } : new List<ElementId>();

        public ICollection<ElementId> Delete(ICollection<ElementId> ids) => ids.SelectMany(Delete).ToList();
    }

    public class Element
    {
        public Element(Document document)
        {
            Document = document;
            Id = document.Add(this);
            Parameters = new ParameterSet(this);
        }

        public ElementId Id { get; private set; }
        public Document Document { get; }
        public bool IsValidObject => Document.GetElement(Id) == this;
        public virtual string Name { get; set; } = "";
        public Category Category { get; set; }
        public Location Location { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ParameterSet Parameters { get; }
        public List<GeometryObject> GeometryObjects { get; } = new List<GeometryObject>();

        public ElementId GetTypeId() => TypeId;

        internal Element Copy()
        {
            // MemberwiseClone shares the original's ParameterSet and GeometryObjects list with the
            // copy, so changing one changes both; Revit's copies are separate elements.
            var copy = (Element)MemberwiseClone();
            copy.Id = Document.Add(copy);
            return copy;
        }

        /// <summary>
        /// The options are ignored here; Revit builds the geometry according to them.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => new GeometryElement(GeometryObjects);

        public Parameter get_Parameter(BuiltInParameter parameterId) => Parameters.FirstOrDefault(p => p.Id.Value == (long)parameterId);
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point)
        {
            Point = point;
        }

        public XYZ Point { get; }
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve)
        {
            Curve = curve;
        }

        public Curve Curve { get; }
    }

    public class Level : Element
    {
        public Level(Document document, double elevation) : base(document)
        {
            Elevation = elevation;
            Category = new Category(BuiltInCategory.OST_Levels);
        }

        public double Elevation { get; }
    }

    public class Wall : Element
    {
        public Wall(Document document) : base(document)
        {
            Category = new Category(BuiltInCategory.OST_Walls);
        }
    }

    public class Floor : Element
    {
        public Floor(Document document) : base(document)
        {
            Category = new Category(BuiltInCategory.OST_Floors);
        }
    }

    public class DirectShape : Element
    {
        public DirectShape(Document document) : base(document)
        {
            Category = new Category(BuiltInCategory.OST_GenericModel);
        }
    }

    public class SpatialElement : Element
    {
        public SpatialElement(Document document) : base(document) { }
    }

    public class CurveElement : Element
    {
        public CurveElement(Document document, Curve curve) : base(document)
        {
            GeometryCurve = curve;
        }

        public Curve GeometryCurve { get; }
    }

    public class ModelCurve : CurveElement
    {
        public ModelCurve(Document document, Curve curve) : base(document, curve) { }
    }

    public class ModelLine : ModelCurve
    {
        public ModelLine(Document document, Curve curve) : base(document, curve)
        {
            Category = new Category(BuiltInCategory.OST_RoomSeparationLines);
        }
    }

    public class ElementType : Element
    {
        public ElementType(Document document) : base(document) { }
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Document document, string familyName, string name) : base(document)
        {
            FamilyName = familyName;
            Name = name;
        }

        public string FamilyName { get; }
    }

    public class FamilyInstance : Element
    {
        public FamilyInstance(Document document, FamilySymbol symbol) : base(document)
        {
            Symbol = symbol;
            TypeId = symbol.Id;
            Category = new Category(BuiltInCategory.OST_GenericModel);
        }

        public FamilySymbol Symbol { get; }
        /// <summary>
        /// Revit's HandOrientation and FacingOrientation are read-only; in this stub they can be
        /// set.
        /// </summary>
        public XYZ HandOrientation { get; set; } = XYZ.BasisX;
        public XYZ FacingOrientation { get; set; } = XYZ.BasisY;
        public bool FacingFlipped { get; set; }
        public bool Mirrored { get; set; }
        public Element SuperComponent { get; set; }
    }
}
