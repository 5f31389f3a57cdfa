/*
 * Packs the 64-bit element id into the first eight bytes of a Guid, leaving the rest zero, and
 * reads those same bytes back, so a value of 42 round-trips to 42.
 */
using System;
using Autodesk.Revit.DB;

namespace ConverterRevit;

public static class ConversionElementId
{
    public static Guid ToGuid(ElementId elementId)
    {
        var targetArray = new byte[16];
        var srcArray = BitConverter.GetBytes(elementId.Value);
        Array.Copy(srcArray, 0, targetArray, 0, srcArray.Length);

        return new Guid(targetArray);
    }

    public static ElementId ToElementId(Guid id)
    {
        return new ElementId(BitConverter.ToInt64(id.ToByteArray(), 0));
    }
}
