/*
 * Builds the add-in's ribbon at startup. It creates the tab, makes sure each named panel exists
 * under it, and adds one push button per command; each button points at a command class in the
 * executing assembly by its full type name. Icons come from a Resources folder beside the
 * assembly, and a missing file leaves the button without an image. The tab must exist before
 * panels are created, so GenerateRibbon calls EnsureRibbonTab first.
 */
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace ChonkRevit2026;

public static class AppUtils
{
    private const string ribbonTab = "Chonk";
    private const string ribbonPanelCluster = "Cluster";
    private const string ribbonPanelSpatial = "Spatial";
    private const string ribbonPanelAnalysis = "Analsysis";
    private const string ribbonPanelAdmin = "Admin";
    /// <summary>
    /// Reuses a panel that already has this name under the tab, so repeated calls do not create
    /// duplicate panels; otherwise a new panel is created under the tab.
    /// </summary>
    public static RibbonPanel EnsureRibbonPanel(UIControlledApplication a, string panelName)
    {
        var ribbonPanel = GetRibbonPanel(a, panelName);
        if (ribbonPanel == null)
        {
            ribbonPanel = a.CreateRibbonPanel(ribbonTab, panelName);
        }
        return ribbonPanel;
    }
    /// <summary>
    /// Linear search by exact, case-sensitive name; returns null when the tab has no panel with
    /// that name.
    /// </summary>
    public static RibbonPanel GetRibbonPanel(UIControlledApplication a, string panelName)
    {
        RibbonPanel result = null;
        var ribbonPanels = a.GetRibbonPanels(ribbonTab);
        foreach (var panel in ribbonPanels)
        {
            if (panel.Name == panelName)
            {
                result = panel;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Any exception from creating the tab is swallowed, including the one Revit throws when the
    /// tab already exists, so calling this more than once is harmless.
    /// </summary>
    public static void EnsureRibbonTab(UIControlledApplication application)
    {
        try
        {
            application.CreateRibbonTab(ribbonTab);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Each class-name string must match a command type compiled into this assembly, because Revit
    /// resolves it only when the button is pressed, not here.
    /// </summary>
    internal static void GenerateRibbon(UIControlledApplication a)
    {
        EnsureRibbonTab(a);

        var ribbonPanelClusterInstance = EnsureRibbonPanel(a, ribbonPanelCluster);

        AddButton(ribbonPanelClusterInstance, "SelSame_32.png", "Select Same", "Select Same", "Select Same",
            "ChonkRevit2026.Commands.SelSameCommand");
        AddButton(ribbonPanelClusterInstance, "ReplaceSame_32.png", "Replace Same", "Replace Same",
            "Replace similar elements with groups or assemblies",
            "ChonkRevit2026.Commands.ReplaceSame.ReplaceSameCombined");
        AddButton(ribbonPanelClusterInstance, "MergeDuplicate_32.png", "Merge Duplicate Groups", "Merge Duplicate Groups",
            "Merge Duplicate Groups",
            "ChonkRevit2026.Commands.MergeDuplicate.MergeDuplicateGroups");


        var ribbonPanelSpatialInstance = EnsureRibbonPanel(a, ribbonPanelSpatial);
        AddButton(ribbonPanelSpatialInstance, "ConvertToArray_32.png", "Convert To Array", "Convert To Array", "Convert To Array",
            "ChonkRevit2026.Commands.ConvertToArray");

        var ribbonPanelAnalysisInstance = EnsureRibbonPanel(a, ribbonPanelAnalysis);
        AddButton(ribbonPanelAnalysisInstance, "DiffParameters_32.png", "Diff Parameters", "Diff Parameters",
            "Compare parameters between two selected elements",
            "ChonkRevit2026.Commands.DiffParametersCommand");

        var ribbonPanelAdminInstance = EnsureRibbonPanel(a, ribbonPanelAdmin);
        AddButton(ribbonPanelAdminInstance, "Chonk_32.png", "Open Window", "Open Window", "Open Window",
            "ChonkRevit2026.Commands.TogglePane");
    }

    /// <summary>
    /// buttonName is the item's internal name and must be unique within the panel, while toolTip
    /// doubles as the visible button text; Revit loads relativeClassName from this assembly's file
    /// path.
    /// </summary>
    public static void AddButton(RibbonPanel panel, string imageName, string buttonName, string toolTip, string longDescription, string relativeClassName)
    {
        var image = LoadImage(imageName);

        var pushButtonData = new PushButtonData(buttonName, toolTip,
            Assembly.GetExecutingAssembly().Location,
            relativeClassName)
        {
            ToolTip = toolTip,
            LongDescription = longDescription,
        };
        pushButtonData.Image = image;
        // AddItem returns a general ribbon item, so the pattern match guards the cast; the same
        // image serves as both the small and the large icon.
        if (panel.AddItem(pushButtonData) is PushButton pushButton)
        {
            pushButton.Enabled = true;
            pushButton.LargeImage = image;
        }
    }

    /// <summary>
    /// For "SelSame_32.png" the path is &lt;assembly folder&gt;\Resources\SelSame_32.png; null is
    /// returned if the folder cannot be found or the file does not exist.
    /// </summary>
    static ImageSource LoadImage(string fileName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        var assemblyPath = assembly.Location;
        var assemblyFolder = Path.GetDirectoryName(assemblyPath);
        if (assemblyFolder == null) return null;

        var imagePath = Path.Combine(assemblyFolder, "Resources", fileName);
        if (!File.Exists(imagePath)) return null;

        var bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        // OnLoad reads the whole file during EndInit so the file is not held open, and Freeze
        // makes the bitmap immutable and usable from other threads.
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.UriSource = new Uri(imagePath, UriKind.Absolute);
        bitmapImage.EndInit();
        bitmapImage.Freeze();
        return bitmapImage;
    }
}
