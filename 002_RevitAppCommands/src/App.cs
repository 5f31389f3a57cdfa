using Autodesk.Revit.UI;
using ChonkRevit2026.DockablePane;
using PluginUtils;
using Autodesk.Revit.UI.Events;

namespace ChonkRevit2026;

public class App : IExternalApplication
{
    /// <summary>
    /// Static so the static GetDockablePane can reach the pane's control. It stays null until
    /// OnStartup has registered the pane.
    /// </summary>
    static PaneProvider paneProvider;

    public static UIApplication CurrentUIApplication { get; set; }

    public Result OnStartup(UIControlledApplication a)
    {

        AppUtils.GenerateRibbon(a);

        RegisterDockablePane(a);

        // Runs on every document open. It stores a UIApplication for the pane, which reads
        // App.CurrentUIApplication and has no other source for it, then hides the pane if it is
        // shown.
        a.ControlledApplication.DocumentOpened += (sender, e) =>
        {
            var uiApp = new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application);
            CurrentUIApplication = uiApp;
            var dockablePane = uiApp.GetDockablePane(DockablePaneIdProvider.PaneId);
            if (dockablePane.IsShown())
            {
                dockablePane.Hide();
            }
        };

        return Result.Succeeded;
    }

    public Result OnShutdown(UIControlledApplication a)
    {
        return Result.Succeeded;
    }

    void RegisterDockablePane(UIControlledApplication a)
    {
        paneProvider = new PaneProvider();
        a.RegisterDockablePane(DockablePaneIdProvider.PaneId, "Chonk", paneProvider);
    }

    public static DockablePane.DockablePane GetDockablePane()
    {
        return paneProvider?.GetControl();
    }

    /// <summary>
    /// Opens the dockable pane and displays command results in the Feedback tab.
    /// </summary>
    /// <param name="uiApp">UIApplication instance</param>
    /// <param name="commandName">Name of the command that was executed</param>
    /// <param name="results">Results text to display</param>
    public static void ShowFeedback(UIApplication uiApp, string commandName, string results)
    {
        // Every exception is swallowed, so feedback can never make the calling command fail.
        try
        {
            // Get dockable pane
            var dockablePane = uiApp.GetDockablePane(DockablePaneIdProvider.PaneId);
            
            // Show pane if it's not shown
            if (!dockablePane.IsShown())
            {
                dockablePane.Show();
            }
            
            // Get dockable window instance
            var window = GetDockablePane();
            // Null before the pane is registered or when the provider returns no control. In that
            // case the pane is only shown.
            if (window != null)
            {
                // Update feedback display
                window.ShowFeedback(commandName, results);
            }
        }
        catch
        {
            // Ignore errors
        }
    }
}
