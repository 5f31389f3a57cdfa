/*
 * Checks Classifier, which compares an external version's geometries with the current ones and
 * sorts their ids into a Diff. The Diff's lists cover unchanged, moved with a transform, uniformly
 * scaled, moved under another id by inference, changed in shape, removed and added. The helper
 * marks the external side External and passes both geometries' ids as the id sets. Ids in a set
 * with no geometry behind them come back as unchecked counts. ContainsChange and ContainsTransform
 * then summarise the Diff.
 */
using Chonk.Diff;
using Chonk.DocumentGeometries;
using Rhino.Geometry;
using static Chonk.Tests.Shapes;

namespace Chonk.Tests;

public class ClassifierTests
{
    /// <summary>
    /// Marks every external geometry External before the call, as the level comparison in the
    /// conversion tests does, and treats exactly the given geometries' ids as checked.
    /// </summary>
    private static Diff.Diff Run(IDocumentGeometry[] external, IDocumentGeometry[] current)
    {
        foreach (var geometry in external) geometry.External = true;
        return new Classifier().Run(external, current, external.Select(g => g.Id).ToHashSet(), current.Select(g => g.Id).ToHashSet());
    }

    /// <summary>
    /// Builds a polyline under a chosen id, so that both versions can share an id and be matched by
    /// id rather than by inference.
    /// </summary>
    private static DocumentGeometryCurve CurveWithId(Guid id, params Point3d[] points) =>
        new(points, id, [GeometryType.Polyline], false);

    [Fact]
    public void Run_sorts_unchanged_moved_removed_added_and_scaled_elements_of_two_versions()
    {
        Guid kept = Guid.NewGuid(), moved = Guid.NewGuid(), scaled = Guid.NewGuid();
        // Each of these lines exists in only one version and carries its own new id.
        var removed = Line(0, 20, 7, 20);
        var added = Line(0, 30, 9, 30);
        // The scaled curve's edges go from 1 and 2 long to 2 and 4 long, a uniform scale by two
        // rather than an isometry.
        IDocumentGeometry[] external =
        [
            CurveWithId(kept, new(0, 0, 0), new(4, 0, 0)),
            CurveWithId(moved, new(0, 5, 0), new(3, 5, 0)),
            CurveWithId(scaled, new(0, 10, 0), new(1, 10, 0), new(1, 12, 0)),
            removed,
        ];
        IDocumentGeometry[] current =
        [
            CurveWithId(kept, new(0, 0, 0), new(4, 0, 0)),
            CurveWithId(moved, new(10, 5, 0), new(13, 5, 0)),
            CurveWithId(scaled, new(0, 10, 0), new(2, 10, 0), new(2, 14, 0)),
            added,
        ];

        var diff = Run(external, current);

        // UnChanged lists the id once per version, so a kept element shows up twice.
        Assert.Equal([kept, kept], diff.UnChanged);
        var transformed = Assert.Single(diff.IsometricallyTransformed);
        Assert.Equal(moved, transformed.SourceId);
        // The moved curve was shifted 10 along X, so its transform must take (0,5,0) to (10,5,0).
        AssertNear(new Point3d(10, 5, 0), Transformed(new Point3d(0, 5, 0), transformed.Transform));
        Assert.Equal(scaled, Assert.Single(diff.UniformlyScaledTransformed).SourceId);
        Assert.Equal([removed.Id], diff.Removed);
        Assert.Equal([added.Id], diff.Added);
        Assert.Empty(diff.Changed);
        Assert.True(diff.ContainsChange());
        Assert.True(diff.ContainsTransform());
    }

    [Fact]
    public void Run_infers_a_single_element_moved_under_another_id_and_keeps_one_in_place_unchanged()
    {
        var stays = Block("Desk", 0, 0);
        var staysCopy = Block("Desk", 0, 0);
        var before = Line(0, 5, 3, 5);
        var after = Line(10, 5, 10, 8);

        // The two desks are alike and in place under different ids. The two lines are both 3 long,
        // one turned and shifted, so they are the only pair left to infer.
        var diff = Run([stays, before], [staysCopy, after]);

        // Each unchanged pair is listed external id first, then current id.
        Assert.Equal([stays.Id, staysCopy.Id], diff.UnChanged);
        var inferred = Assert.Single(diff.InferredIsometricallyTransformed);
        Assert.Equal((before.Id, after.Id), (inferred.SourceId, inferred.TargetId));
        Assert.True(diff.ContainsTransform());
    }

    [Fact]
    public void Run_pairs_several_alike_elements_that_all_moved_by_the_transforms_that_match_most()
    {
        var external = new[] { Line(0, 0, 2, 0), Line(0, 1, 2, 1), Line(0, 5, 2, 5) };
        // Two lines moved 10 along X and one moved 20. Each external line is expected to pair with
        // the current line in the same position, and its transform is checked on the line's end
        // point.
        var current = new[] { Line(10, 0, 12, 0), Line(10, 1, 12, 1), Line(20, 5, 22, 5) };

        var diff = Run(external, current);

        Assert.Empty(diff.Removed);
        Assert.Empty(diff.Added);
        var pairs = diff.InferredIsometricallyTransformed.ToDictionary(t => t.SourceId);
        Assert.Equal(3, pairs.Count);
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(current[i].Id, pairs[external[i].Id].TargetId);
            AssertNear(current[i].DescriptorPoints[1], Transformed(external[i].DescriptorPoints[1], pairs[external[i].Id].Transform));
        }
    }

    [Fact]
    public void Run_leaves_the_unmatched_ones_of_several_alike_elements_removed_or_added()
    {
        var external = new[] { Line(0, 0, 2, 0), Line(0, 1, 2, 1), Line(0, 2, 2, 2) };
        // Three alike lines meet only two current ones: two pairs are inferred and the third
        // external line is left as removed.
        var current = new[] { Line(10, 0, 12, 0), Line(10, 1, 12, 1) };

        var diff = Run(external, current);

        Assert.Equal(2, diff.InferredIsometricallyTransformed.Count);
        Assert.Equal([external[2].Id], diff.Removed);
        Assert.Empty(diff.Added);
    }

    [Fact]
    public void Run_keeps_alike_elements_in_place_unchanged_and_does_not_pair_points()
    {
        // The lines stay where they were, while both points move. Points are alike wherever they
        // stand, yet they are not paired: they end up removed and added.
        var external = new IDocumentGeometry[] { Line(0, 0, 2, 0), Line(0, 1, 2, 1), new DocumentGeometryPoint([new(0, 0, 0)], Guid.NewGuid()), new DocumentGeometryPoint([new(1, 1, 0)], Guid.NewGuid()) };
        var current = new IDocumentGeometry[] { Line(0, 0, 2, 0), Line(0, 1, 2, 1), new DocumentGeometryPoint([new(5, 5, 0)], Guid.NewGuid()), new DocumentGeometryPoint([new(6, 6, 0)], Guid.NewGuid()) };

        var diff = Run(external, current);

        // Two lines in place give four entries, one per version each.
        Assert.Equal(4, diff.UnChanged.Count);
        Assert.Equal([external[2].Id, external[3].Id], diff.Removed);
        Assert.Equal([current[2].Id, current[3].Id], diff.Added);
        Assert.Empty(diff.InferredIsometricallyTransformed);
    }

    [Fact]
    public void Run_calls_an_element_of_one_id_with_another_shape_changed_and_counts_unchecked_ids()
    {
        var id = Guid.NewGuid();
        IDocumentGeometry[] external = [CurveWithId(id, new(0, 0, 0), new(1, 0, 0), new(1, 1, 0))];
        // Under the same id the third point moves from (1,1) to (3,1), so the shape differs and
        // the element counts as changed.
        IDocumentGeometry[] current = [CurveWithId(id, new(0, 0, 0), new(1, 0, 0), new(3, 1, 0))];
        external[0].External = true;

        // The external id set holds one id with no geometry, counted as one unchecked; the current
        // set matches its geometry exactly, giving zero.
        var diff = new Classifier().Run(external, current, [id, Guid.NewGuid()], [id]);

        Assert.Equal(id, Assert.Single(diff.Changed).TargetId);
        Assert.Equal(1, diff.UnCheckedInExternal);
        Assert.Equal(0, diff.UnCheckedInCurrent);
        Assert.True(diff.ContainsChange());
    }

    [Fact]
    public void A_diff_with_nothing_but_unchanged_elements_contains_no_change()
    {
        var id = Guid.NewGuid();
        var diff = Run([CurveWithId(id, new(0, 0, 0), new(4, 0, 0))], [CurveWithId(id, new(0, 0, 0), new(4, 0, 0))]);

        Assert.False(diff.ContainsChange());
        Assert.False(diff.ContainsTransform());
        // A Changed entry with the identity transform does not count as a transform, while one
        // that translates by 1 along X does.
        Assert.False(new Diff.Diff { Changed = [new DiffTransform(id, id, Transform.Identity)] }.ContainsTransform());
        Assert.True(new Diff.Diff { Changed = [new DiffTransform(id, id, Transform.Translation(1, 0, 0))] }.ContainsTransform());
    }
}
