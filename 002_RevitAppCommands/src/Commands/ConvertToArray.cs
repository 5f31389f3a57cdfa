/*
 * Replaces a selection of alike elements lying on one line with a Revit linear array.
 * ArrayFinder.Find1DArray gets the selection's geometries and gives either null or the start
 * index, member count and start-to-end translation. The start element is kept, the other selected
 * elements are deleted, and the array is made from the kept element, all in one transaction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Chonk.ArraySearch;
using ConverterRevit;

namespace ChonkRevit2026.Commands;

/// <summary>
/// Replaces selected alike elements on a line by a linear array of the first of them.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class ConvertToArray : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiApp = commandData.Application;
        App.CurrentUIApplication = uiApp;
        if (!Licensing.CheckLicense(5, out _)) return Result.Cancelled;

        var doc = uiApp.ActiveUIDocument.Document;
        var geometries = Utils.CreateDocumentGeometries(doc, SelectionUtils.SelectElements(uiApp.ActiveUIDocument)).ToArray();
        var array = ArrayFinder.Find1DArray(geometries);
        if (array == null)
        {
            App.ShowFeedback(uiApp, "Convert To Array", "The selection is no linear array of alike elements.");
            return Result.Failed;
        }

        var startId = ConversionElementId.ToElementId(geometries[array.StartIndex].Id);
        var translation = new XYZ(array.TranslationStartToEnd.X, array.TranslationStartToEnd.Y, array.TranslationStartToEnd.Z);
        using (var transaction = new Transaction(doc, "Convert To Array"))
        {
            transaction.Start();
            // Deleting the others first leaves only the start element, which the array then
            // repeats at their places.
            doc.Delete(geometries.Select(g => ConversionElementId.ToElementId(g.Id)).Where(id => id != startId).ToList());
            // With the Last anchor the translation places the last member, so four members
            // spanning 0 to 9 end up 3 apart.
            LinearArray.Create(doc, doc.ActiveView, startId, array.Count, translation, ArrayAnchorMember.Last);
            transaction.Commit();
        }

        App.ShowFeedback(uiApp, "Convert To Array", $"Converted {array.Count} elements into a linear array.");
        return Result.Succeeded;
    }
}
