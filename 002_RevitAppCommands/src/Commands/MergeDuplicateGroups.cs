/*
 * Finds alike groups across the whole document, not just the selection. Each group's members
 * become one geometry array, MetaClusterNested gives each group a label, and within a label every
 * group takes the type of the first. The changes run in one transaction, and the number of retyped
 * groups is reported.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Chonk.GroupingByMulti;

namespace ChonkRevit2026.Commands.MergeDuplicate;

/// <summary>
/// Gives groups whose members are alike the group type of the first of them.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class MergeDuplicateGroups : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiApp = commandData.Application;
        App.CurrentUIApplication = uiApp;
        if (!Licensing.CheckLicense(5, out _)) return Result.Cancelled;

        var doc = uiApp.ActiveUIDocument.Document;
        var groups = new FilteredElementCollector(doc).OfClass(typeof(Group)).Cast<Group>().ToList();
        var memberGeometries = groups.Select(group => Utils.CreateDocumentGeometries(doc, group.GetMemberIds()).ToArray()).ToArray();
        // labels is indexed like groups, and groups with equal labels count as alike.
        var labels = new MetaClusterNested(memberGeometries).Create();

        int changed = 0;
        using (var transaction = new Transaction(doc, "Merge Duplicate Groups"))
        {
            transaction.Start();
            // GroupBy keeps first-seen order, so the kept type belongs to the lowest-indexed
            // group: labels [0,1,0,0] with types A,B,C,A retype only group 2, and changed ends at
            // 1.
            foreach (var alike in Enumerable.Range(0, groups.Count).GroupBy(i => labels[i]))
            {
                var groupType = groups[alike.First()].GroupType;
                foreach (var group in alike.Skip(1).Select(i => groups[i]).Where(group => group.GroupType.Id != groupType.Id))
                {
                    group.GroupType = groupType;
                    changed++;
                }
            }
            transaction.Commit();
        }

        App.ShowFeedback(uiApp, "Merge Duplicate Groups", $"Gave {changed} of {groups.Count} groups the type of an alike group.");
        return Result.Succeeded;
    }
}
