using Autodesk.Revit.UI;

namespace ChonkRevit2026.DockablePane;

/// <summary>
/// Creates the Chonk pane's control when Revit sets the dockable pane up, and hands it back to the add-in.
/// </summary>
public class PaneProvider : IDockablePaneProvider
{
    private DockablePane control;

    public void SetupDockablePane(DockablePaneProviderData data)
    {
        // GetControl returns null until Revit has called this method.
        control = new DockablePane();
        data.FrameworkElement = control;
    }

    public DockablePane GetControl() => control;
}
