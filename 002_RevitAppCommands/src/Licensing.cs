/*
 * Runs a license check from a shared utility library and, when it fails, brings up the dockable
 * pane on its license tab. CheckLicense makes sure the app-data folder exists, runs the check,
 * reports the license type, and returns false when no license exists or the check does not pass.
 * The pane can only be shown through App.CurrentUIApplication, which is set when a document opens.
 * Before that, only the tab switch is tried.
 */
using Autodesk.Revit.UI;
using ChonkRevit2026.DockablePane;
using PluginUtils;

namespace ChonkRevit2026;

internal static class Licensing
{
    /// <summary>
    /// daysNotTocheck is passed straight to the check, and licenseType is assigned before either
    /// early return, so callers receive it on every returned path.
    /// </summary>
    internal static bool CheckLicense(int daysNotTocheck, out int licenseType)
    {
        Utilities.EnsureAppDataFolderExistence("Chonk");
        
        var check = new Check("Chonk");
        var result = check.CheckLicense(daysNotTocheck);
        
        licenseType = result.LicenseType;
        
        if (!result.LicenseExists)
        {
            OpenPaneAndShowLicenseTab();
            return false;
        }

        if (!result.Ok)
        {
            OpenPaneAndShowLicenseTab();
            return false;
        }

        return true;
    }
    /// <summary>
    /// Uses a fixed value of 5 for the same check parameter and reads only whether a license
    /// exists.
    /// </summary>
    internal static bool LicenseExists()
    {
        Utilities.EnsureAppDataFolderExistence("Chonk");
        var licenseType = new Check("Chonk").CheckLicense(5);
        return licenseType.LicenseExists;
    }

    /// <summary>
    /// The pane is shown only if it is hidden. If anything throws, the catch still tries to switch
    /// an existing pane to its license tab without showing it.
    /// </summary>
    private static void OpenPaneAndShowLicenseTab(UIApplication uiApp = null)
    {
        try
        {
            DockablePane.DockablePane window = null;
            
            // Open the pane
            if (uiApp != null)
            {
                var dockablePane = uiApp.GetDockablePane(DockablePaneIdProvider.PaneId);
                if (!dockablePane.IsShown())
                {
                    dockablePane.Show();
                }
            }
            else
            {
                // Try to get UIApplication from App.CurrentUIApplication
                var currentUiApp = App.CurrentUIApplication;
                if (currentUiApp != null)
                {
                    var dockablePane = currentUiApp.GetDockablePane(DockablePaneIdProvider.PaneId);
                    if (!dockablePane.IsShown())
                    {
                        dockablePane.Show();
                    }
                }
            }

            // Get the window instance and show license tab
            window = App.GetDockablePane();
            if (window != null)
            {
                window.ShowLicenseTab();
            }
        }
        catch (Exception)
        {
            // Fallback: try to show license tab anyway
            var window = App.GetDockablePane();
            if (window != null)
            {
                window.ShowLicenseTab();
            }
        }
    }
    
}
