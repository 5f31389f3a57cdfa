// Stand-in for Revit's API (RevitAPI.dll): rooms, with only the members that Chonk's code calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum SpatialElementBoundaryLocation
    {
        Finish,
        Center,
    }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
    }

    public class BoundarySegment
    {
        private readonly Curve curve;

        public BoundarySegment(Curve curve)
        {
            this.curve = curve;
        }

        public Curve GetCurve() => curve;
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>A room: its boundary loops are given, each a list of segments.</summary>
    public class Room : SpatialElement
    {
        public Room(Document document) : base(document)
        {
            Category = new Category(BuiltInCategory.OST_Rooms);
        }

        public IList<IList<BoundarySegment>> Boundary { get; set; } = new List<IList<BoundarySegment>>();

        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) => Boundary;
    }
}
