/*
 * Two external-event handlers let the dockable pane run Revit work where the API is usable. Each
 * keeps the pane it was built with, and when Revit raises its event, the handler passes the
 * UIApplication to the matching pane method. GetName supplies the label Revit uses for the event.
 */
using Autodesk.Revit.UI;
using ChonkRevit2026.Settings;
using ChonkRevit2026.Commands;

namespace ChonkRevit2026.DockablePane;

public class CompareFloorsEventHandler : IExternalEventHandler
{
    private DockablePane _control;

    public CompareFloorsEventHandler(DockablePane control)
    {
        _control = control;
    }

    public void Execute(UIApplication app)
    {
        _control.ExecuteCompareFloors(app);
    }

    public string GetName()
    {
        return "Compare Floors Event";
    }
}

public class ClearHighlightsEventHandler : IExternalEventHandler
{
    private DockablePane _control;

    public ClearHighlightsEventHandler(DockablePane control)
    {
        _control = control;
    }

    public void Execute(UIApplication app)
    {
        _control.ExecuteClearHighlights(app);
    }

    public string GetName()
    {
        return "Clear Highlights Event";
    }
}
