/*
 * Hides the dockable pane found by DockablePaneIdProvider.PaneId when it is shown, and shows it
 * otherwise.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ChonkRevit2026.Commands;

/// <summary>
/// Shows the Chonk pane, or hides it when it is shown.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class TogglePane : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiApp = commandData.Application;
        App.CurrentUIApplication = uiApp;
        if (!Licensing.CheckLicense(5, out _)) return Result.Cancelled;

        var pane = uiApp.GetDockablePane(DockablePaneIdProvider.PaneId);
        // Hiding returns at once, so feedback appears only when the pane is opened.
        if (pane.IsShown())
        {
            pane.Hide();
            return Result.Succeeded;
        }

        pane.Show();
        App.ShowFeedback(uiApp, "Open Window", "The Chonk pane is open.");
        return Result.Succeeded;
    }
}
