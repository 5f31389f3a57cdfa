/*
 * Checks the converters from Revit elements to document geometries: walls, family instances,
 * floors, rooms and room separation lines. Each converter takes an optional z offset that is added
 * to every point. It also checks the element id to Guid round trip and the Rhino to Revit
 * transform conversion. The last test converts the elements of two levels, moves one level onto
 * the other and runs the Classifier on them, as a level comparison does. Every element is made in
 * the doc field.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Chonk.DocumentGeometries;
using ConverterRevit;
using Rhino.Geometry;
using static Chonk.Tests.Shapes;
using Arc = Autodesk.Revit.DB.Arc;
using Curve = Autodesk.Revit.DB.Curve;
using Line = Autodesk.Revit.DB.Line;

namespace Chonk.Tests;

public class ConversionTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own Document.
    /// </summary>
    private readonly Document doc = new();

    private static Point3d P(double x, double y, double z) => new(x, y, z);

    /// <summary>
    /// Rebuilds a curve of the same points with the given kind and closure. Same then holds only if
    /// the converter produced that kind and closure, since curves of another kind or closure
    /// differ.
    /// </summary>
    private static bool IsCurveOf(IDocumentGeometry geometry, GeometryType type, bool closed) =>
        geometry.EqualsIsometrically(new DocumentGeometryCurve(geometry.DescriptorPoints, Guid.NewGuid(), [type], closed)).Same;

    /// <summary>
    /// Without a level the wall gets InvalidElementId, so it belongs to no level.
    /// </summary>
    private Wall WallOn(Curve curve, Level level = null) =>
        new(doc) { Location = new LocationCurve(curve), LevelId = level?.Id ?? ElementId.InvalidElementId };

    /// <summary>
    /// The family is always "Desk" and the type defaults to "Small", which gives the block name
    /// "Desk:Small".
    /// </summary>
    private FamilyInstance Desk(XYZ point, Level level = null, string type = "Small") =>
        new(doc, new FamilySymbol(doc, "Desk", type)) { Location = new LocationPoint(point), LevelId = level?.Id ?? ElementId.InvalidElementId };

    [Fact]
    public void ConversionWall_gives_a_line_or_the_arc_points_of_the_wall_and_null_without_a_location_curve()
    {
        // The offset of 2 lifts both ends to z 2. The arc wall has no offset, so its z stays 0.
        var line = ConversionWall.DocumentGeometry(WallOn(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(4, 0, 0))), 2);
        var arc = ConversionWall.DocumentGeometry(WallOn(new Arc(new XYZ(1, 1, 0), 2, 0, Math.PI / 2, XYZ.BasisX, XYZ.BasisY)));

        Assert.Equal([P(0, 0, 2), P(4, 0, 2)], line.DescriptorPoints);
        Assert.True(IsCurveOf(line, GeometryType.Line, false));
        Assert.False(IsCurveOf(line, GeometryType.Polyline, false));
        // A quarter arc of radius 2 about (1,1) gives its start (3,1), its centre (1,1) and its
        // end (1,3). Rounding to nine places absorbs the error of cos(pi/2).
        Assert.Equal([P(3, 1, 0), P(1, 1, 0), P(1, 3, 0)], arc.DescriptorPoints.Select(p => new Point3d(Math.Round(p.X, 9), Math.Round(p.Y, 9), p.Z)));
        Assert.True(IsCurveOf(arc, GeometryType.Arc, true));
        // A wall without a location curve converts to null.
        Assert.Null(ConversionWall.DocumentGeometry(new Wall(doc)));
    }

    [Fact]
    public void A_closed_arc_gives_a_three_point_circle()
    {
        // A full turn becomes a three-point circle with the centre first. The third point is
        // expected one radius, here 1, from the centre.
        var circle = ConversionWall.DocumentGeometry(WallOn(new Arc(new XYZ(5, 5, 0), 1, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY)));

        Assert.Equal(3, circle.DescriptorPoints.Length);
        Assert.Equal(P(5, 5, 0), circle.DescriptorPoints[0]);
        Assert.Equal(1, circle.DescriptorPoints[2].DistanceTo(P(5, 5, 0)), 9);
        Assert.True(IsCurveOf(circle, GeometryType.ThreePointCircle, true));
        // Another centre and start angle with the same radius still match, while radius 2 does
        // not.
        Assert.True(circle.EqualsIsometrically(ConversionWall.DocumentGeometry(WallOn(new Arc(new XYZ(0, 0, 0), 1, 1, 1 + 2 * Math.PI, XYZ.BasisX, XYZ.BasisY)))).Same);
        Assert.False(circle.EqualsIsometrically(ConversionWall.DocumentGeometry(WallOn(new Arc(new XYZ(0, 0, 0), 2, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY)))).Same);
    }

    [Fact]
    public void ConversionFamilyInstance_gives_a_block_named_family_and_type_and_a_mirrored_one_differs_in_the_up_point()
    {
        var desk = Desk(new XYZ(2, 3, 0));
        var mirroredDesk = Desk(new XYZ(8, 3, 0));
        mirroredDesk.Mirrored = true;

        var block = ConversionFamilyInstance.DocumentGeometry(desk, 1);
        var mirrored = ConversionFamilyInstance.DocumentGeometry(mirroredDesk, 1);

        Assert.Equal(ConversionElementId.ToGuid(desk.Id), block.Id);
        // The points are the origin, then the ends of unit X, unit Y and unit Z from it, all
        // raised by the offset of 1 to z 1.
        Assert.Equal([P(2, 3, 1), P(3, 3, 1), P(2, 4, 1), P(2, 3, 2)], block.DescriptorPoints);
        Assert.True(block.EqualsIsometrically(new DocumentGeometryBlockInstance(block.DescriptorPoints, Guid.NewGuid(), "Desk:Small")).Same);
        Assert.False(block.EqualsIsometrically(new DocumentGeometryBlockInstance(block.DescriptorPoints, Guid.NewGuid(), "Desk:Large")).Same);
        // The mirrored desk's up point is (8,3,0), one unit below its origin at z 1 instead of
        // above, and the comparison reports this as Mirror.
        Assert.Equal(P(8, 3, 0), mirrored.DescriptorPoints[3]);
        Assert.Equal(true, block.EqualsIsometrically(mirrored).Mirror);
    }

    [Fact]
    public void A_line_based_family_instance_gives_a_curve_with_its_family_and_type_names()
    {
        // The beam has a location line and no level, and no offset is passed.
        var beam = new FamilyInstance(doc, new FamilySymbol(doc, "Beam", "Steel")) { Location = new LocationCurve(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, 5, 0))) };

        var curve = (DocumentGeometryBase)ConversionFamilyInstance.DocumentGeometry(beam);

        // A line-based instance gives four points, the last (0,0,1) one unit above the start. Its
        // Data holds the family and type names.
        Assert.Equal(4, curve.DescriptorPoints.Length);
        Assert.Equal(P(0, 0, 1), curve.DescriptorPoints[3]);
        Assert.Equal(new Dictionary<string, string> { ["Family Name"] = "Beam", ["Type Name"] = "Steel" }, curve.Data);
        // An instance without a location converts to null.
        Assert.Null(ConversionFamilyInstance.DocumentGeometry(new FamilyInstance(doc, beam.Symbol)));
    }

    [Fact]
    public void ConversionFloor_gives_a_mesh_of_the_triangulated_vertices_of_its_solids()
    {
        var floor = new Floor(doc);
        // The solid has a triangle face at z 0 and a rectangle face at z -1.
        floor.GeometryObjects.Add(new Solid(new Face(new XYZ(0, 0, 0), new XYZ(4, 0, 0), new XYZ(4, 3, 0)), new Face(new XYZ(0, 0, -1), new XYZ(4, 0, -1), new XYZ(4, 3, -1), new XYZ(0, 3, -1))));

        var mesh = ConversionFloor.DocumentGeometry(floor, 10);

        Assert.IsType<DocumentGeometryMesh>(mesh);
        // With offset 10 the vertices come face by face: the triangle's three at z 10, then the
        // rectangle's four at z 9.
        Assert.Equal([P(0, 0, 10), P(4, 0, 10), P(4, 3, 10), P(0, 0, 9), P(4, 0, 9), P(4, 3, 9), P(0, 3, 9)], mesh.DescriptorPoints);
    }

    [Fact]
    public void ConversionRoom_gives_a_point_at_the_centre_of_its_boundary_with_its_name_and_counts()
    {
        var room = new Room(doc);
        XYZ[] corners = [new(0, 0, 0), new(4, 0, 0), new(4, 2, 0), new(0, 2, 0)];
        // Each segment runs from one corner to the next, and the index wraps with % 4 so the last
        // closes back to the first.
        room.Boundary = [corners.Select((c, i) => new BoundarySegment(Line.CreateBound(c, corners[(i + 1) % 4]))).ToList()];
        room.Parameters.Add(new Parameter(new Definition("Name"), "Office", BuiltInParameter.ROOM_NAME));

        var point = (DocumentGeometryPoint)ConversionRoom.DocumentGeometry(room, 3);

        // The centre of the 4 by 2 rectangle is (2,1), lifted to z 3 by the offset.
        Assert.Equal([P(2, 1, 3)], point.DescriptorPoints);
        Assert.Equal("Office", point.Data["Name"]);
        Assert.Equal("1", point.Data["Polygon Count"]);
        Assert.Equal("4", point.Data["Segment Count"]);
        // With sides of 4 and 2 the expected ratio is written with two decimals as 2.00.
        Assert.Equal("2.00", point.Data["Segment Length Ratio"]);
    }

    [Fact]
    public void ConversionRoomSeparationCurve_gives_the_curve_of_the_line()
    {
        var separation = new ModelLine(doc, Line.CreateBound(new XYZ(1, 1, 0), new XYZ(1, 6, 0)));

        // An offset of -2 lowers both ends to z -2.
        var curve = ConversionRoomSeparationCurve.DocumentGeometry(separation, -2);

        Assert.Equal([P(1, 1, -2), P(1, 6, -2)], curve.DescriptorPoints);
        // The id comes from ConversionElementId, the same mapping the other converters use.
        Assert.Equal(ConversionElementId.ToGuid(separation.Id), curve.Id);
        // A model curve holding a quarter arc converts like an arc wall.
        var curved = ConversionRoomSeparationCurve.DocumentGeometry(new ModelCurve(doc, new Arc(new XYZ(0, 0, 0), 2, 0, Math.PI / 2, XYZ.BasisX, XYZ.BasisY)));
        Assert.True(IsCurveOf(curved, GeometryType.Arc, true));
    }

    [Fact]
    public void ConversionElementId_round_trips_an_id_through_a_guid()
    {
        // This id value is beyond the 32-bit range and still round trips.
        var id = new ElementId(123456789012);

        Assert.Equal(id, ConversionElementId.ToElementId(ConversionElementId.ToGuid(id)));
        Assert.NotEqual(ConversionElementId.ToGuid(id), ConversionElementId.ToGuid(new ElementId(5)));
    }

    [Fact]
    public void ConvertRhinoToRevitTransform_carries_the_origin_and_axes()
    {
        // The rotation by 90 degrees about Z comes first, then the translation by (1,2,3): X goes
        // to Y, Y goes to -X, and the origin lands at (1,2,3).
        var rhino = Rhino.Geometry.Transform.Translation(1, 2, 3) * Rhino.Geometry.Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin);

        var revit = ConverterRevit.Utils.ConvertRhinoToRevitTransform(rhino);

        Assert.Equal((1.0, 2.0, 3.0), (revit.Origin.X, revit.Origin.Y, revit.Origin.Z));
        // Rounding absorbs the error of cos(pi/2), which is not exactly zero.
        Assert.Equal((0.0, 1.0, 0.0), (Math.Round(revit.BasisX.X, 9), Math.Round(revit.BasisX.Y, 9), revit.BasisX.Z));
        Assert.Equal((-1.0, 0.0, 0.0), (Math.Round(revit.BasisY.X, 9), Math.Round(revit.BasisY.Y, 9), revit.BasisY.Z));
        Assert.Equal((0.0, 0.0, 1.0), (revit.BasisZ.X, revit.BasisZ.Y, revit.BasisZ.Z));
        Assert.False(revit.HasReflection);
    }

    [Fact]
    public void Compare_floors_finds_elements_unchanged_moved_added_and_removed_between_two_levels()
    {
        // The levels stand at elevations 0 and 10, and the level 2 walls are drawn at z 10.
        var level1 = new Level(doc, 0);
        var level2 = new Level(doc, 10);
        var unchanged1 = WallOn(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(4, 0, 0)), level1);
        var unchanged2 = WallOn(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(4, 0, 10)), level2);
        var moved1 = WallOn(Line.CreateBound(new XYZ(0, 5, 0), new XYZ(6, 5, 0)), level1);
        var moved2 = WallOn(Line.CreateBound(new XYZ(3, 8, 10), new XYZ(9, 8, 10)), level2);
        var onlyOnLevel1 = Desk(new XYZ(1, 1, 0), level1);
        var onlyOnLevel2 = WallOn(Line.CreateBound(new XYZ(0, 20, 10), new XYZ(8, 20, 10)), level2);

        // As DockablePane.CreateDiff: the compared level's elements are moved onto the current one and marked External
        var current = CreateDocumentGeometries(level1, 0);
        // The offset 0 - 10 = -10 drops level 2 onto level 1, so the walls that match coincide.
        var external = CreateDocumentGeometries(level2, level1.Elevation - level2.Elevation);
        foreach (var geometry in external) geometry.External = true;
        var diff = new Chonk.Diff.Classifier().Run(external, current, external.Select(g => g.Id).ToHashSet(), current.Select(g => g.Id).ToHashSet());

        Guid Id(Element element) => ConversionElementId.ToGuid(element.Id);
        // The unchanged pair is listed with the external level 2 id first.
        Assert.Equal([Id(unchanged2), Id(unchanged1)], diff.UnChanged);
        // Both moved walls are 6 long but stand in different places under different ids, so the
        // move from the level 2 wall to the level 1 wall is inferred.
        var moved = Assert.Single(diff.InferredIsometricallyTransformed);
        Assert.Equal((Id(moved2), Id(moved1)), (moved.SourceId, moved.TargetId));
        // The current side is level 1, so the desk found only there is added and the wall found
        // only on level 2 is removed.
        Assert.Equal([Id(onlyOnLevel1)], diff.Added);
        Assert.Equal([Id(onlyOnLevel2)], diff.Removed);
    }

    /// <summary>
    /// Converts the walls and family instances on the level with the given z offset. Every other
    /// element maps to null.
    /// </summary>
    private IDocumentGeometry[] CreateDocumentGeometries(Level level, double zOffset) =>
        new FilteredElementCollector(doc).WherePasses(new ElementLevelFilter(level.Id)).Select(element => element switch
        {
            Wall wall => ConversionWall.DocumentGeometry(wall, zOffset),
            FamilyInstance instance => ConversionFamilyInstance.DocumentGeometry(instance, zOffset),
            _ => null
        }).ToArray();
}
