/*
 * Checks AutoBlock, which takes a flat array of geometries and a distance and proposes sets of ids
 * whose arrangement is repeated elsewhere. The static Run returns the proposals directly. The
 * instance Run is awaited with a cancellation token and a progress sink, and leaves its result in
 * Proposals.
 */
using Chonk.DocumentGeometries;
using Chonk.Search;
using static Chonk.Tests.Shapes;

namespace Chonk.Tests;

public class AutoBlockTests
{
    /// <summary>A line, a desk and a short line, repeated along X; the parts of one arrangement are at most three apart.</summary>
    private static IDocumentGeometry[][] Arrangements(int count) =>
        Enumerable.Range(0, count)
            .Select(i => new IDocumentGeometry[] { Line(20 * i, 0, 20 * i + 2, 0), Block("Desk", 20 * i + 1, 1), Line(20 * i, 3, 20 * i + 1, 3) })
            .ToArray();

    /// <summary>
    /// Keeps every reported value in order, so the sequence of progress reports can be checked
    /// afterwards.
    /// </summary>
    private class Recorder : IProgress<int>
    {
        public List<int> Values { get; } = [];
        public void Report(int value) => Values.Add(value);
    }

    [Fact]
    public void Run_proposes_a_block_of_the_arrangement_that_is_repeated()
    {
        var arrangements = Arrangements(3);

        // At distance 5 the parts of each arrangement (at most three apart) go together, while
        // copies 20 apart stay separate. The one proposal is expected to be the ids of the first
        // arrangement.
        var proposals = AutoBlock.Run(arrangements.SelectMany(a => a).ToArray(), 5).ToList();

        var proposal = Assert.Single(proposals);
        Assert.Equal(arrangements[0].Select(g => g.Id).Order(), proposal.Order());
    }

    [Fact]
    public void Run_proposes_nothing_where_nothing_repeats()
    {
        // A single arrangement has nothing to repeat, and at distance 0.5 the parts of an
        // arrangement, which lie up to three apart, no longer hold together.
        Assert.Empty(AutoBlock.Run(Arrangements(1).SelectMany(a => a).ToArray(), 5));
        Assert.Empty(AutoBlock.Run(Arrangements(3).SelectMany(a => a).ToArray(), 0.5));
    }

    [Fact]
    public async Task The_instance_Run_reports_progress_and_stops_when_cancelled()
    {
        var geometries = Arrangements(3).SelectMany(a => a).ToArray();
        var progress = new Recorder();
        var autoBlock = new AutoBlock();

        await autoBlock.Run(geometries, 5, CancellationToken.None, progress);

        Assert.Single(autoBlock.Proposals);
        // Reporting is expected to start with 1 and then 10, with every later value between 10 and
        // 100.
        Assert.Equal([1, 10], progress.Values.Take(2));
        Assert.True(progress.Values.Count > 2);
        Assert.All(progress.Values.Skip(2), value => Assert.InRange(value, 10, 100));

        var cancelled = new AutoBlock();
        var cancelledProgress = new Recorder();
        // A token that is already cancelled stops the run after the first report of 1 and leaves
        // Proposals null.
        await cancelled.Run(geometries, 5, new CancellationToken(true), cancelledProgress);

        Assert.Null(cancelled.Proposals);
        Assert.Equal([1], cancelledProgress.Values);
    }
}
