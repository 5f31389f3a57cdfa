/*
 * Checks that exactly two elements were selected or picked, reports their ids, and hands both
 * elements to the pane's parameter diff.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ChonkRevit2026.Commands;

/// <summary>
/// Shows the parameters of two selected or picked elements side by side in the pane.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class DiffParametersCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiApp = commandData.Application;
        App.CurrentUIApplication = uiApp;
        if (!Licensing.CheckLicense(5, out _)) return Result.Cancelled;

        var uiDoc = uiApp.ActiveUIDocument;
        var ids = SelectionUtils.SelectElements(uiDoc).ToList();
        // Zero, one, or three or more ids end the command as Failed, with the count in the
        // message.
        if (ids.Count != 2)
        {
            App.ShowFeedback(uiApp, "Diff Parameters", $"Two elements are needed to compare their parameters; {ids.Count} were given.");
            return Result.Failed;
        }

        App.ShowFeedback(uiApp, "Diff Parameters", $"Comparing the parameters of elements {ids[0].Value} and {ids[1].Value}.");
        // When GetDockablePane gives null no diff is shown, yet the command still returns
        // Succeeded after the feedback above.
        App.GetDockablePane()?.ShowParameterDiff(uiDoc.Document.GetElement(ids[0]), uiDoc.Document.GetElement(ids[1]));
        return Result.Succeeded;
    }
}
