/*
 * Pairs a converted geometry with a success flag. ConvertCurve reports failure with an empty point
 * geometry rather than null, so callers test IsSuccess instead of checking for null.
 */
using Chonk.DocumentGeometries;

namespace Support;

internal class ConversionResult
{
    private readonly IDocumentGeometry geometry;
    private readonly bool isSuccess;

    internal ConversionResult(IDocumentGeometry geometry, bool isSuccess)
    {
        this.geometry = geometry;
        this.isSuccess = isSuccess;
    }

    internal IDocumentGeometry GetGeometry()
    {
        return geometry;
    }

    internal bool IsSuccess()
    {
        return isSuccess;
    }
}
