/*
 * Checks grouping of geometries by shape descriptor and the equality checks it rests on.
 * EqualsIsometrically and EqualsUniformlyScaled return a result whose Same tells whether the
 * shapes match, with Scale or Mirror where they apply. ClusterByDescriptorCreator puts geometry
 * indexes into clusters of matching shapes, either over all geometries or only around chosen ids.
 * The cases cover each geometry kind, the tolerance, attached data and degenerate input.
 */
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Rhino.Geometry;
using static Chonk.Tests.Shapes;

namespace Chonk.Tests;

public class GroupingTests
{
    [Fact]
    public void ClusterByDescriptorCreator_groups_equal_lines_and_blocks_and_marks_the_mirrored_one()
    {
        var line = Line(0, 0, 2, 0);
        var turned = Line(5, 5, 5, 7);
        // From (1,1) to (1+√2, 1+√2) the line is √(2+2) = 2 long, the same as the first line, only
        // turned and raised to z 3.
        var raised = Line(1, 1, 1 + Math.Sqrt(2), 1 + Math.Sqrt(2), 3);
        var longer = Line(0, 0, 4, 0);
        var block = Block("Desk", 0, 0);
        var movedTurned = Block("Desk", 10, 3, Math.PI / 3);
        var mirrored = Block("Desk", -4, 8, 1, mirrored: true);
        IDocumentGeometry[] geometries = [line, turned, block, raised, longer, movedTurned, mirrored];

        // Lines of length 2 form one cluster, the three desks another, and the line of length 4
        // stands alone. The clusters are expected in the order of their lowest index.
        var clusters = new ClusterByDescriptorCreator(geometries).ClustersByDescriptor;

        Assert.Equal(3, clusters.Count);
        Assert.Equal([0, 1, 3], clusters[0].GeometryIndexes().Order());
        Assert.Equal([2, 5, 6], clusters[1].GeometryIndexes().Order());
        Assert.Equal([4], clusters[2].GeometryIndexes());
        // RelativeReflection marks the mirrored desk true and both unmirrored desks false.
        var reflections = clusters[1].MatchByDescriptors.ToDictionary(m => m.GeometryIndex, m => m.RelativeReflection);
        Assert.Equal(false, reflections[2]);
        Assert.Equal(false, reflections[5]);
        Assert.Equal(true, reflections[6]);
    }

    [Fact]
    public void ClusterByDescriptorCreator_around_chosen_ids_adds_the_others_that_match_and_no_other_clusters()
    {
        var chosen = Line(0, 0, 3, 0);
        var alike = Line(0, 5, 0, 8);
        var other = Line(0, 0, 1, 0);

        // Only the cluster of the chosen line is built. The other line of length 3 joins it, while
        // the line of length 1 does not.
        var creator = new ClusterByDescriptorCreator([other, chosen, alike], [chosen.Id]);

        var cluster = Assert.Single(creator.ClustersByDescriptor);
        Assert.Equal([1, 2], cluster.GeometryIndexes().Order());
        // InputGeometryIndexes holds the index of the chosen geometry only.
        Assert.Equal([1], creator.Input.InputGeometryIndexes);
    }

    [Fact]
    public void EqualsUniformlyScaled_finds_a_curve_scaled_by_two_with_the_scale_between_them()
    {
        // The curve's edges are 1 and 2 long and the other's are 2 and 4. Scale is this shape's
        // size over the other's: 0.5 one way and 2 the other.
        var curve = Curve(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 2, 0));
        var scaled = Curve(new Point3d(5, 5, 0), new Point3d(7, 5, 0), new Point3d(7, 9, 0));

        var match = curve.EqualsUniformlyScaled(scaled);

        Assert.True(match.Same);
        Assert.Equal(0.5, match.Scale, 9);
        Assert.Equal(2, scaled.EqualsUniformlyScaled(curve).Scale, 9);
        // A scaled copy is not an isometric match.
        Assert.False(curve.EqualsIsometrically(scaled).Same);
    }

    [Fact]
    public void Scaled_shapes_are_found_for_lines_and_non_planar_points_too()
    {
        var line = Line(0, 0, 1, 0);
        var longLine = Line(3, 3, 3, 6);
        var block = Block("Desk", 0, 0);
        // The desk stands at the origin, so multiplying its points by 3 gives a desk three times
        // as large.
        var bigBlock = new DocumentGeometryBlockInstance(block.DescriptorPoints.Select(p => p * 3).ToArray(), Guid.NewGuid(), "Desk");

        // A line of length 1 against one of length 3 gives scale 1/3.
        Assert.Equal(1.0 / 3, line.EqualsUniformlyScaled(longLine).Scale, 9);
        var blockMatch = block.EqualsUniformlyScaled(bigBlock);
        Assert.True(blockMatch.Same);
        Assert.Equal(1.0 / 3, blockMatch.Scale, 9);
        Assert.False(block.EqualsIsometrically(bigBlock).Same);
    }

    [Fact]
    public void Equality_holds_within_the_absolute_tolerance_only()
    {
        var line = Line(0, 0, 2, 0);

        // A length error of half the tolerance still matches, while twice the tolerance does not.
        Assert.True(line.EqualsIsometrically(Line(0, 0, 2 + Globals.absoluteTolerance / 2, 0)).Same);
        Assert.False(line.EqualsIsometrically(Line(0, 0, 2 + Globals.absoluteTolerance * 2, 0)).Same);
    }

    [Fact]
    public void Curves_differ_by_kind_closure_data_and_point_count()
    {
        Point3d[] points = [new(0, 0, 0), new(1, 0, 0), new(1, 1, 0)];
        var polyline = new DocumentGeometryCurve(points, Guid.NewGuid(), [GeometryType.Polyline], false);

        // With the same points, a change of kind, closure or point count each breaks the match.
        Assert.False(polyline.EqualsIsometrically(new DocumentGeometryCurve(points, Guid.NewGuid(), [GeometryType.Arc], false)).Same);
        Assert.False(polyline.EqualsIsometrically(new DocumentGeometryCurve(points, Guid.NewGuid(), [GeometryType.Polyline], true)).Same);
        Assert.False(polyline.EqualsIsometrically(Curve(points[0], points[1])).Same);
        // Data must be present and equal on both sides: data against none differs, while equal
        // data matches.
        var withData = new DocumentGeometryCurve(points, Guid.NewGuid(), [GeometryType.Polyline], false) { Data = new() { ["Type Name"] = "A" } };
        Assert.False(polyline.EqualsIsometrically(withData).Same);
        var sameData = new DocumentGeometryCurve(points, Guid.NewGuid(), [GeometryType.Polyline], false) { Data = new() { ["Type Name"] = "A" } };
        Assert.True(withData.EqualsIsometrically(sameData).Same);
        Assert.False(polyline.EqualsIsometrically(Block("Desk", 0, 0)).Same);
    }

    [Fact]
    public void Blocks_of_other_definitions_differ()
    {
        // Blocks match only under the same definition name.
        Assert.False(Block("Desk", 0, 0).EqualsIsometrically(Block("Chair", 0, 0)).Same);
    }

    [Fact]
    public void Breps_compare_their_edge_kinds_and_meshes_their_points()
    {
        Point3d[] box = [new(0, 0, 0), new(2, 0, 0), new(2, 1, 0), new(0, 1, 0), new(0, 0, 1)];
        Point3d[] movedBox = box.Select(p => p + new Vector3d(4, 4, 4)).ToArray();
        GeometryType[][] edges = [[GeometryType.Line, GeometryType.Line], [GeometryType.Arc]];

        var brep = new DocumentGeometryBrep(box, Guid.NewGuid(), edges);
        // Breps match when moved, but not with fewer edges on a face or with another edge kind.
        Assert.True(brep.EqualsIsometrically(new DocumentGeometryBrep(movedBox, Guid.NewGuid(), edges)).Same);
        Assert.False(brep.EqualsIsometrically(new DocumentGeometryBrep(movedBox, Guid.NewGuid(), [[GeometryType.Line], [GeometryType.Arc]])).Same);
        Assert.False(brep.EqualsIsometrically(new DocumentGeometryBrep(movedBox, Guid.NewGuid(), [[GeometryType.Line, GeometryType.Arc], [GeometryType.Arc]])).Same);

        var mesh = new DocumentGeometryMesh(box, Guid.NewGuid());
        Assert.True(mesh.EqualsIsometrically(new DocumentGeometryMesh(movedBox, Guid.NewGuid())).Same);
        // Meshes compare their points: dropping one breaks the match, and a mesh never matches a
        // brep of the same points.
        Assert.False(mesh.EqualsIsometrically(new DocumentGeometryMesh(box.Take(4).ToArray(), Guid.NewGuid())).Same);
        Assert.False(mesh.EqualsIsometrically(brep).Same);
        Point3d[] tetra = [new(0, 0, 0), new(1, 0, 0), new(0, 1, 0), new(0, 0, 1), new(1, 1, 1)];
        // Moving the fifth point from (1,1,1) to (1,1,-1) changes its distance from (0,0,1) from
        // √2 to √6, so the point sets are not isometric.
        Assert.False(new DocumentGeometryMesh(tetra, Guid.NewGuid()).EqualsIsometrically(new DocumentGeometryMesh([.. tetra[..4], new(1, 1, -1)], Guid.NewGuid())).Same);
    }

    [Fact]
    public void Hatches_compare_their_outline_in_their_plane_and_their_curve_kinds()
    {
        Point3d[] outline = [new(0, 0, 0), new(3, 0, 0), new(3, 1, 0), new(0, 1, 0)];
        Point3d[] standing = [new(5, 0, 0), new(5, 0, 3), new(5, 1, 3), new(5, 1, 0)];
        var hatch = new DocumentGeometryHatch(outline, Guid.NewGuid(), [GeometryType.Polyline]);

        // The 3 by 1 outline standing in the plane x = 5 matches the flat one, since outlines are
        // compared within their own plane.
        Assert.True(hatch.EqualsIsometrically(new DocumentGeometryHatch(standing, Guid.NewGuid(), [GeometryType.Polyline])).Same);
        Assert.False(hatch.EqualsIsometrically(new DocumentGeometryHatch(standing, Guid.NewGuid(), [GeometryType.Nurbs])).Same);
        // A doubled outline is not isometric.
        Assert.False(hatch.EqualsIsometrically(new DocumentGeometryHatch(outline.Select(p => p * 2).ToArray(), Guid.NewGuid(), [GeometryType.Polyline])).Same);
    }

    [Fact]
    public void Points_are_the_same_wherever_they_are_unless_their_data_differ()
    {
        var point = new DocumentGeometryPoint([new Point3d(0, 0, 0)], Guid.NewGuid()) { Data = new() { ["Name"] = "Office" } };
        var elsewhere = new DocumentGeometryPoint([new Point3d(9, 9, 9)], Guid.NewGuid()) { Data = new() { ["Name"] = "Office" } };
        var other = new DocumentGeometryPoint([new Point3d(0, 0, 0)], Guid.NewGuid()) { Data = new() { ["Name"] = "Hall" } };

        // Points match anywhere and at any scale, and are told apart only by data, so no data
        // differs from a name.
        Assert.True(point.EqualsIsometrically(elsewhere).Same);
        Assert.True(point.EqualsUniformlyScaled(elsewhere).Same);
        Assert.False(point.EqualsIsometrically(other).Same);
        Assert.False(point.EqualsIsometrically(new DocumentGeometryPoint([new Point3d(0, 0, 0)], Guid.NewGuid())).Same);
    }

    [Fact]
    public void Degenerate_curves_of_coincident_points_are_alike()
    {
        var dot = Curve(new Point3d(1, 1, 1), new Point3d(1, 1, 1), new Point3d(1, 1, 1));
        var otherDot = Curve(new Point3d(5, 0, 0), new Point3d(5, 0, 0), new Point3d(5, 0, 0));

        // Curves whose points all coincide match wherever they are, and empty input gives no
        // clusters.
        Assert.True(dot.EqualsIsometrically(otherDot).Same);
        Assert.Empty(new ClusterByDescriptorCreator([]).ClustersByDescriptor);
    }
}
