/*
 * Selects every element whose shape matches a selected one. Geometries of all instances that the
 * category filter returns go to ClusterByDescriptorCreator together with the selected ids, and the
 * geometry indexes of all its clusters become the new selection.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Chonk.GroupingByDescriptor;
using ConverterRevit;

namespace ChonkRevit2026.Commands;

/// <summary>
/// Selects every element of the document that has the shape of a selected one.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class SelSameCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiApp = commandData.Application;
        App.CurrentUIApplication = uiApp;
        if (!Licensing.CheckLicense(5, out _)) return Result.Cancelled;

        var uiDoc = uiApp.ActiveUIDocument;
        var selectedIds = SelectionUtils.SelectElements(uiDoc);
        var geometries = Utils.CreateDocumentGeometries(uiDoc.Document, SelectionUtils.ChonkCategoryFilter.GetAllInstancesFromDocument(uiDoc.Document)).ToArray();

        var creator = new ClusterByDescriptorCreator(geometries, selectedIds.Select(ConversionElementId.ToGuid));
        // Each cluster's indexes point into geometries, so they map back to element ids through
        // that array.
        var sameIds = creator.ClustersByDescriptor
            .SelectMany(cluster => cluster.GeometryIndexes())
            .Select(index => ConversionElementId.ToElementId(geometries[index].Id))
            .ToList();

        // The found ids replace the current selection rather than adding to it.
        uiDoc.Selection.SetElementIds(sameIds);
        App.ShowFeedback(uiApp, "Select Same", $"Selected {sameIds.Count} elements of the same shape as the {selectedIds.Count()} selected.");
        return Result.Succeeded;
    }
}
