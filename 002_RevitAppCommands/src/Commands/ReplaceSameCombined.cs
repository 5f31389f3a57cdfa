/*
 * Finds every other set of elements like the selection among all instances that the category
 * filter returns. It then turns the selection into a new group or assembly and puts a moved copy
 * of it in place of each set. ClusterByDescriptorCreator is built from all geometries and the
 * selected ids, and MetaCluster derives the other sets from it. TransformCreation turns the same
 * creator and sets into one transform per set.
 */
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Chonk.GroupingByDescriptor;
using Chonk.GroupingByMulti;
using ConverterRevit;
using Rhino.Geometry;

namespace ChonkRevit2026.Commands.ReplaceSame;

/// <summary>
/// Makes a group or an assembly of the selection and replaces every other set of elements like it with a copy.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class ReplaceSameCombined : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiApp = commandData.Application;
        App.CurrentUIApplication = uiApp;
        if (!Licensing.CheckLicense(5, out _)) return Result.Cancelled;

        var doc = uiApp.ActiveUIDocument.Document;
        var selectedIds = SelectionUtils.SelectElements(uiApp.ActiveUIDocument).ToList();
        var geometries = Utils.CreateDocumentGeometries(doc, SelectionUtils.ChonkCategoryFilter.GetAllInstancesFromDocument(doc)).ToArray();

        var creator = new ClusterByDescriptorCreator(geometries, selectedIds.Select(ConversionElementId.ToGuid));
        var otherSets = new MetaCluster(creator).Create();
        // Finding no match is not an error: the command ends as Succeeded before any transaction
        // starts.
        if (otherSets.Count == 0)
        {
            App.ShowFeedback(uiApp, "Replace Same", "No other set of elements like the selection was found.");
            return Result.Succeeded;
        }

        var answer = MessageBox.Show($"Found {otherSets.Count} sets like the selection. Replace them with a group (Yes) or an assembly (No)?",
            "Replace Same", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (answer == MessageBoxResult.Cancel) return Result.Cancelled;

        using (var transaction = new Transaction(doc, "Replace Same"))
        {
            transaction.Start();
            // Yes makes a group; No makes an assembly named by the first selected element's
            // category.
            Element container = answer == MessageBoxResult.Yes
                ? doc.Create.NewGroup(selectedIds)
                : AssemblyInstance.Create(doc, selectedIds, doc.GetElement(selectedIds[0]).Category.Id);

            // The loop pairs transforms[i] with otherSets[i], so the two lists must come in the
            // same order.
            var transforms = TransformCreation.CreateTransforms(creator, otherSets, Point3d.Origin).ToList();
            for (int i = 0; i < otherSets.Count; i++)
            {
                // The copy is made in place over the container and is only then moved by the set's
                // transform.
                var copyId = ElementTransformUtils.CopyElement(doc, container.Id, XYZ.Zero).First();
                Utils.TransformElement(doc, ConverterRevit.Utils.ConvertRhinoToRevitTransform(transforms[i]), copyId);
                // Indexes point into geometries, the whole-document array, not into the selection;
                // the selection itself stays, now inside the container.
                doc.Delete(otherSets[i].Indexes.Select(index => ConversionElementId.ToElementId(geometries[index].Id)).ToList());
            }
            transaction.Commit();
        }

        var kind = answer == MessageBoxResult.Yes ? "group" : "assembly";
        App.ShowFeedback(uiApp, "Replace Same", $"Replaced {otherSets.Count} sets of elements with copies of the new {kind}.");
        return Result.Succeeded;
    }
}
