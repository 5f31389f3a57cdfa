/*
 * Limits picking and collecting to a fixed set of built-in categories. As a selection filter,
 * AllowElement accepts elements whose category is in the set, and AllowReference accepts any
 * reference. GetAllInstancesFromDocument gathers ids in two passes, optionally limited to one
 * level. The first pass takes family instances in any allowed category. The second takes element
 * classes that are each paired with one specific category.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace ChonkRevit2026;

public class FilterByCategory : ISelectionFilter
{
    /// <summary>
    /// Set only in a constructor; the array constructor stores the caller's array itself, so later
    /// changes to that array change what the filter allows.
    /// </summary>
    private readonly BuiltInCategory[] categories;

    public FilterByCategory(BuiltInCategory category)
    {
        categories = new[] { category };
    }

    public FilterByCategory(BuiltInCategory[] categories)
    {
        this.categories = categories;
    }

    public IList<ElementId> GetAllInstancesFromDocument(Document doc)
    {
        return GetAllInstancesFromDocument(doc, null);
    }

    /// <summary>
    /// Gets all instances of allowed categories from the document, optionally filtered by level.
    /// </summary>
    /// <param name="doc">The document to query</param>
    /// <param name="level">Optional level to filter elements by. If null, returns all elements regardless of level.</param>
    /// <returns>List of element IDs that match the allowed categories and optional level</returns>
    public IList<ElementId> GetAllInstancesFromDocument(Document doc, Level level)
    {
        // With all five supported categories, the result holds family instances in those
        // categories, then walls, floors, room spatial elements, generic-model DirectShapes and
        // room-separation curve elements.
        var elementIds = new List<ElementId>();
        
        // Handle FamilyInstance separately (regular family instances)
        elementIds.AddRange(GetElementsByType<FamilyInstance>(doc, level));
        
        // Handle specific element types that aren't FamilyInstances
        var typeCategoryPairs = new[]
        {
            (typeof(Wall), BuiltInCategory.OST_Walls),
            (typeof(Floor), BuiltInCategory.OST_Floors),
            (typeof(SpatialElement), BuiltInCategory.OST_Rooms),
            (typeof(DirectShape), BuiltInCategory.OST_GenericModel),
            (typeof(CurveElement), BuiltInCategory.OST_RoomSeparationLines)
        };

        // Only pairs whose category is allowed are queried; for example, a filter for OST_Walls
        // alone adds Wall ids here and skips the other four classes.
        foreach (var (type, category) in typeCategoryPairs)
        {
            if (categories.Contains(category))
            {
                elementIds.AddRange(GetElementsByTypeAndCategory(doc, type, category, level));
            }
        }

        return elementIds;
    }

    private IEnumerable<ElementId> GetElementsByType<T>(Document doc) where T : Element
    {
        return GetElementsByType<T>(doc, null);
    }

    /// <summary>
    /// OfClass narrows to T before the category filter; a null level means elements on all levels
    /// are returned.
    /// </summary>
    private IEnumerable<ElementId> GetElementsByType<T>(Document doc, Level level) where T : Element
    {
        var collector = new FilteredElementCollector(doc)
            .OfClass(typeof(T));

        // Apply category filter - handle multiple categories properly
        collector = ApplyCategoryFilter(collector);

        if (level != null)
        {
            var levelFilter = new ElementLevelFilter(level.Id);
            collector = collector.WherePasses(levelFilter);
        }

        return collector.ToElementIds();
    }

    private IEnumerable<ElementId> GetElementsByTypeAndCategory(Document doc, Type elementType, BuiltInCategory category)
    {
        return GetElementsByTypeAndCategory(doc, elementType, category, null);
    }

    /// <summary>
    /// The class and category are applied together because a class alone, such as SpatialElement,
    /// can cover more than one category, and the category keeps only the paired one.
    /// </summary>
    private IEnumerable<ElementId> GetElementsByTypeAndCategory(Document doc, Type elementType, BuiltInCategory category, Level level)
    {
        var collector = new FilteredElementCollector(doc)
            .OfClass(elementType)
            .OfCategory(category);

        if (level != null)
        {
            var levelFilter = new ElementLevelFilter(level.Id);
            collector = collector.WherePasses(levelFilter);
        }

        return collector.ToElementIds();
    }

    /// <summary>
    /// One category uses the quick OfCategory filter; several are turned into ElementIds from the
    /// enum's numeric value and matched with OR semantics by ElementMulticategoryFilter.
    /// </summary>
    private FilteredElementCollector ApplyCategoryFilter(FilteredElementCollector collector)
    {
        if (categories.Length == 1)
        {
            // Single category - use simple filter
            return collector.OfCategory(categories[0]);
        }
        else
        {
            // Multiple categories - use ElementMulticategoryFilter
            var categoryIds = categories.Select(c => new ElementId((long)c)).ToList();
            var multicategoryFilter = new ElementMulticategoryFilter(categoryIds);
            return collector.WherePasses(multicategoryFilter);
        }
    }

    /// <summary>
    /// Elements without a category are rejected. A built-in category's id value equals its enum
    /// value, so the comparison works without looking up Category objects.
    /// </summary>
    public bool AllowElement(Element elem)
    {
        if (elem.Category == null) return false;
        var catId = elem.Category.Id;
        return categories.Any(c => catId.Value == (long)c);
    }

    /// <summary>
    /// Returns true for every reference, so picking is filtered by element only.
    /// </summary>
    public bool AllowReference(Reference reference, XYZ position)
    {
        return true;
    }
}
