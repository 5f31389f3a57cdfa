/*
 * Flattens an element's parameters into a case-insensitive name-to-text dictionary, skipping empty
 * values, a fixed ignore list and caller-given keys. Strings are kept as they are, while integers
 * and doubles are written with the invariant culture. Doubles of length, area, volume and angle
 * type are first converted to millimeters, square meters, cubic meters and degrees. Element ids
 * are replaced by the name of the element they reference.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Support;


internal static class ParameterExtractor
{
    /// <summary>
    /// Matched case-sensitively against the full key, including any category prefix.
    /// </summary>
    private static readonly HashSet<string> KeysToIgnore = new HashSet<string>
    {
        "Export to IFC",
        "IfcGUID",
        "Work Plane"
    };

    public static Dictionary<string, string> ExtractParameters(Element element, HashSet<string> keysToAvoid = null)
    {
        // Because keys are case-insensitive, parameters whose names differ only in letter case
        // collide, and the later one overwrites the earlier.
        var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        ExtractParameters(parameters, element.Parameters, keysToAvoid);

        return parameters;
    }

    private static void ExtractParameters(
        Dictionary<string, string> data,
        ParameterSet parameters,
        HashSet<string> keysToAvoid = null,
        string category = "")
    {
        foreach (Parameter parameter in parameters)
        {
            if (parameter == null || !parameter.HasValue) continue;

            // A parameter without a definition gets a key made from its id, such as "P_123". The
            // category prefix is always empty when called from the public overload.
            var key = category + (parameter.Definition?.Name ?? $"P_{parameter.Id.Value}");
            if (KeysToIgnore.Contains(key)) continue;
            if (keysToAvoid != null && keysToAvoid.Contains(key)) continue;

            switch (parameter.StorageType)
            {
                case StorageType.String:
                    var strVal = parameter.AsString();
                    if (string.IsNullOrWhiteSpace(strVal)) continue;
                    data[key] = strVal;
                    break;

                case StorageType.Integer:
                    data[key] = parameter.AsInteger().ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case StorageType.Double:
                    var doubleVal = parameter.AsDouble();
                    var dataType = parameter.Definition?.GetDataType();

                    // Internal units are feet, so a length of 1.0 becomes 304.8 and is written
                    // "304.8". Doubles of any other type keep their internal value.
                    if (dataType == SpecTypeId.Length)
                        doubleVal = UnitUtils.ConvertFromInternalUnits(doubleVal, UnitTypeId.Millimeters);
                    else if (dataType == SpecTypeId.Area)
                        doubleVal = UnitUtils.ConvertFromInternalUnits(doubleVal, UnitTypeId.SquareMeters);
                    else if (dataType == SpecTypeId.Volume)
                        doubleVal = UnitUtils.ConvertFromInternalUnits(doubleVal, UnitTypeId.CubicMeters);
                    else if (dataType == SpecTypeId.Angle)
                        doubleVal = UnitUtils.ConvertFromInternalUnits(doubleVal, UnitTypeId.Degrees);

                    // Writes up to four decimals with no trailing zeros, so 1.23456 gives "1.2346"
                    // and 2.0 gives "2".
                    data[key] = doubleVal.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case StorageType.ElementId:
                    var elementId = parameter.AsElementId();

                    if (elementId == ElementId.InvalidElementId) continue;

                    Document doc = null;

                    if (parameter.Element != null)
                        doc = parameter.Element.Document;

                    if (doc != null)
                    {
                        var refElement = doc.GetElement(elementId);
                        // Falls back to the raw id number when the referenced element cannot be
                        // found. The else branch does the same when the parameter has no owning
                        // element.
                        data[key] = refElement?.Name ??
                                    elementId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        data[key] = elementId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }

                    break;

                default:
                    continue;
            }
        }
    }
}
