/*
 * Fixed GUID through which the add-in looks up its dockable pane.
 */
using Autodesk.Revit.UI;

namespace ChonkRevit2026;

public static class DockablePaneIdProvider
{
    public static readonly DockablePaneId PaneId = new(new Guid("bffb6530-a888-4b57-bea2-12dc246aff55"));
}
