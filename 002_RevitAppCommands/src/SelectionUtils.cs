/*
 * Chooses the elements a command works on. A preselection is returned as it is when every element
 * is in a supported category. Otherwise the supported categories are listed in the pane's
 * feedback, and the user picks elements through the shared category filter. An empty selection
 * goes straight to picking.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ChonkRevit2026.Commands;

namespace ChonkRevit2026;

internal static class SelectionUtils
{
    internal static IEnumerable<ElementId> SelectElements(UIDocument uiDoc)
    {
        var ids = uiDoc.Selection.GetElementIds();
        if (ids.Any())
        {
            if (ids.All(id => ChonkCategoryFilter.AllowElement(uiDoc.Document.GetElement(id))))
            {
                return ids;
            }

            // Names are shortened for display; for example, OST_RoomSeparationLines becomes "•
            // RoomSeparationLines".
            App.ShowFeedback(uiDoc.Application, "All Commands",
                $"The selection contains categories that are not supported.\n\nPlease select only supported categories:\n{string.Join("\n", [.. Utils.supportedCategories.Select(c => $"• {c.ToString().Replace("OST_", "").Replace("_", " ")}")])}");
        }
        return Utils.SelectObjects(uiDoc, ChonkCategoryFilter);
    }

    internal static FilterByCategory ChonkCategoryFilter = new(Utils.supportedCategories);
}
