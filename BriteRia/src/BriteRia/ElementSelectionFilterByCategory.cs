/*
 * Lets interactive picking accept only elements whose category id equals the built-in category
 * given at construction, while every reference is accepted.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BriteRia
{
	public class ElementSelectionFilterByCategory : ISelectionFilter
	{
		long _category;

		public ElementSelectionFilterByCategory(BuiltInCategory cat)
		{
			_category = (long) cat;
		}

		public bool AllowElement(Element elem)
		{
			// Elements without a category are rejected.
			if ((null != elem) && (null != elem.Category) && elem.Category.Id.Value == _category)
			{
				return true;
			}
			return false;
		}

		public bool AllowReference(Reference reference, XYZ position)
		{
			return true;
		}
	}
}
