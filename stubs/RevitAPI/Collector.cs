// Stand-in for Autodesk Revit (a CAD system that is not rebuilt): finding the elements of a document.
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

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _categoryId;

        public ElementCategoryFilter(BuiltInCategory category)
        {
            _categoryId = new ElementId(category);
        }

        internal override bool Passes(Element element) => element.Category != null && element.Category.Id.Equals(_categoryId);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _document;
        private readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Collects the elements the view holds: the model elements whose category is not hidden in it, and the
        /// elements of no category (sketch planes, views, families, materials).
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId)
            : this(document)
        {
            var view = (View)document.GetElement(viewId);
            _filters.Add(element => element.Category == null || element.Category.CategoryType == CategoryType.Model && !view.GetCategoryHidden(element.Category.Id));
        }

        public FilteredElementCollector OfClass(Type type)
        {
            _filters.Add(type.IsInstanceOfType);

            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            _filters.Add(filter.Passes);

            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            _filters.Add(element => !(element is ElementType));

            return this;
        }

        public ICollection<ElementId> ToElementIds() => this.Select(element => element.Id).ToList();

        /// <summary>
        /// With no filter applied this stub yields every element of the document, unlike Revit,
        /// which throws when such a collector is iterated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() =>
            _document.Elements.Where(element => _filters.All(filter => filter(element))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
