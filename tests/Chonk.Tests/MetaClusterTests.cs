/*
 * Checks MetaCluster, which starts from descriptor clusters built around a chosen set of
 * geometries. It finds other groups standing in the same relative arrangement, whether moved,
 * turned or mirrored, and returns their indexes and whether they are mirrored.
 * TransformCreation.CreateTransforms then gives one transform per copy that maps the set onto it.
 * MetaClusterNested gives whole sets labels, so that alike sets share one label.
 */
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Chonk.GroupingByMulti;
using Rhino.Geometry;
using static Chonk.Tests.Shapes;

namespace Chonk.Tests;

public class MetaClusterTests
{
    /// <summary>A desk with a line in front of it, at (x, y) and turned by angle about the origin of the set.</summary>
    private static IDocumentGeometry[] DeskSet(double x, double y, double angle = 0, double deskX = 1)
    {
        // Turns the local point (u, v) by angle about the set's origin, then shifts it to (x, y).
        Point3d At(double u, double v) => new(x + u * Math.Cos(angle) - v * Math.Sin(angle), y + u * Math.Sin(angle) + v * Math.Cos(angle), 0);
        var desk = At(deskX, 1);
        return [Curve(At(0, 0), At(2, 0)), Block("Desk", desk.X, desk.Y, angle)];
    }

    [Fact]
    public void Create_finds_the_moved_and_turned_copies_of_a_set_and_CreateTransforms_maps_the_set_onto_each()
    {
        var set = DeskSet(0, 0);
        var moved = DeskSet(10, 0);
        var turned = DeskSet(20, 0, Math.PI / 2);
        var unrelated = Line(40, 40, 42, 40);
        IDocumentGeometry[] geometries = [.. set, unrelated, .. turned, .. moved];
        var creator = new ClusterByDescriptorCreator(geometries, set.Select(g => g.Id));

        var copies = new MetaCluster(creator).Create();

        Assert.Equal(2, copies.Count);
        Assert.Equal([3, 4], copies[0].Indexes.Order());
        Assert.Equal([5, 6], copies[1].Indexes.Order());

        // The transforms come in the same order as the copies, which is why the targets list
        // turned before moved.
        var transforms = TransformCreation.CreateTransforms(creator, copies, Point3d.Origin).ToList();
        IDocumentGeometry[][] targets = [turned, moved];
        for (int c = 0; c < 2; c++)
        {
            for (int g = 0; g < set.Length; g++)
            {
                for (int p = 0; p < set[g].DescriptorPoints.Length; p++)
                {
                    AssertNear(targets[c][g].DescriptorPoints[p], Transformed(set[g].DescriptorPoints[p], transforms[c]));
                }
            }
        }
    }

    [Fact]
    public void Create_finds_no_copy_where_the_parts_stand_otherwise_and_none_in_an_empty_document()
    {
        var set = DeskSet(0, 0);
        // With deskX 1.5 the desk sits half a unit further along its line, so the parts no longer
        // stand as in the set. The set alone has no copy either.
        IDocumentGeometry[] geometries = [.. set, .. DeskSet(10, 0, 0, deskX: 1.5)];

        Assert.Empty(new MetaCluster(new ClusterByDescriptorCreator(geometries, set.Select(g => g.Id))).Create());
        Assert.Empty(new MetaCluster(new ClusterByDescriptorCreator(set, set.Select(g => g.Id))).Create());
    }

    [Fact]
    public void Create_finds_a_mirrored_copy_and_CreateTransforms_mirrors_onto_it()
    {
        var set = new IDocumentGeometry[] { Line(0, 0, 2, 0), Block("Desk", 1, 1), Line(0, 3, 0, 4) };
        // Only the desk is mirrored. The lines still stand where a mirror in the line's direction
        // would put them, so the whole set counts as one mirrored copy.
        var mirrored = new IDocumentGeometry[] { Line(10, 0, 12, 0), Block("Desk", 11, 1, mirrored: true), Line(10, 3, 10, 4) };
        IDocumentGeometry[] geometries = [.. set, .. mirrored];
        var creator = new ClusterByDescriptorCreator(geometries, set.Select(g => g.Id));

        var copy = Assert.Single(new MetaCluster(creator).Create());

        Assert.Equal([3, 4, 5], copy.Indexes.Order());
        Assert.True(copy.Mirror);
        var transform = Assert.Single(TransformCreation.CreateTransforms(creator, [copy], Point3d.Origin));
        for (int p = 0; p < 4; p++)
        {
            // All four desk points, the flipped up point included, must land on the mirrored desk.
            AssertNear(mirrored[1].DescriptorPoints[p], Transformed(set[1].DescriptorPoints[p], transform));
        }
    }

    [Fact]
    public void MetaClusterNested_gives_alike_sets_one_label()
    {
        // The first two sets are alike, the second turned by 1 radian. The third has its desk
        // shifted and the fourth is a lone line, so three distinct labels are expected.
        IDocumentGeometry[][] sets = [DeskSet(0, 0), DeskSet(10, 0, 1), DeskSet(20, 0, 0, deskX: 1.5), [Line(0, 9, 2, 9)]];

        var labels = new MetaClusterNested(sets).Create();

        Assert.Equal(labels[0], labels[1]);
        Assert.Equal(3, labels.Distinct().Count());
    }
}
