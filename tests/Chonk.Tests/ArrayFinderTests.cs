/*
 * Checks ArrayFinder.Find1DArray on blocks from Shapes: one case that forms an array and three
 * that give null.
 */
using Chonk.ArraySearch;
using Chonk.DocumentGeometries;
using Rhino.Geometry;
using static Chonk.Tests.Shapes;

namespace Chonk.Tests;

public class ArrayFinderTests
{
    [Fact]
    public void Find1DArray_orders_alike_blocks_on_a_line_from_start_to_end()
    {
        IDocumentGeometry[] blocks = [Block("Desk", 3, 2), Block("Desk", 6, 2), Block("Desk", 0, 2), Block("Desk", 9, 2)];

        var array = ArrayFinder.Find1DArray(blocks);

        Assert.NotNull(array);
        // Start and end are indexes in input order: the blocks given 0 and 9 as first number are
        // at 2 and 3, and their difference is the translation (9,0,0).
        Assert.Equal(2, array.StartIndex);
        Assert.Equal(3, array.EndIndex);
        Assert.Equal(4, array.Count);
        Assert.Equal(new Vector3d(9, 0, 0), array.TranslationStartToEnd);
    }

    [Fact]
    public void Find1DArray_gives_null_off_a_line_for_other_shapes_and_for_fewer_than_two()
    {
        Assert.Null(ArrayFinder.Find1DArray([Block("Desk", 0, 0), Block("Desk", 3, 0), Block("Desk", 6, 1)]));
        Assert.Null(ArrayFinder.Find1DArray([Block("Desk", 0, 0), Block("Desk", 3, 0), Block("Chair", 6, 0)]));
        Assert.Null(ArrayFinder.Find1DArray([Block("Desk", 0, 0)]));
    }
}
