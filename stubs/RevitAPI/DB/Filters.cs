// Stand-in for Revit's API (RevitAPI.dll): element filtering, with only the members that Chonk's code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementLevelFilter : ElementFilter
    {
        private readonly ElementId levelId;

        public ElementLevelFilter(ElementId levelId)
        {
            this.levelId = levelId;
        }

        internal override bool Passes(Element element) => element.LevelId == levelId;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<ElementId> categoryIds;

        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds)
        {
            this.categoryIds = categoryIds.ToHashSet();
        }

        internal override bool Passes(Element element) => element.Category != null && categoryIds.Contains(element.Category.Id);
    }

    /// <summary>The elements of a document that pass every filter applied so far.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document)
        {
            elements = document.Elements;
        }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);

        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category != null && e.Category.Id.Value == (long)category);

        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);

        public ICollection<ElementId> ToElementIds() => elements.Select(e => e.Id).ToList();

        /// <summary>
        /// With no filter applied, this stub enumerates every element of the document; Revit throws
        /// when a collector without any filter is iterated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => elements.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Where(Func<Element, bool> predicate)
        {
            elements = elements.Where(predicate);
            return this;
        }
    }
}
