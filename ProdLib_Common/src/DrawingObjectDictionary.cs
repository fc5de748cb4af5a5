/*
 * Holds primitives keyed by their GUID. If a GUID is already present, Dictionary.Add throws, and
 * Insert then stops partway, keeping the entries it already added.
 */
using System.Collections.Generic;

namespace ProdLib_Common;

public class DrawingObjectDictionary : Dictionary<string, DrawingPrimitiveBase>
{
	public DrawingObjectDictionary()
	{
	}

	public void Add(DrawingPrimitiveBase oDrawingObject)
	{
		Add(oDrawingObject.GUID, oDrawingObject);
	}

	public void Insert(DrawingObjectDictionary dictDrawingObjectDictionary)
	{
		foreach (DrawingPrimitiveBase value in dictDrawingObjectDictionary.Values)
		{
			Add(value);
		}
	}

	public void ClearWpfReferences()
	{
		foreach (DrawingPrimitiveBase value in Values)
		{
			// A primitive whose WpfObjects is already null is skipped along with its children. For
			// the rest, the recursion runs on each child's own Children dictionary, not on
			// value.Children.
			if (value.WpfObjects == null)
			{
				continue;
			}
			value.WpfObjects.Clear();
			value.WpfObjects = null;
			if (value.Children == null)
			{
				continue;
			}
			foreach (DrawingPrimitiveBase value2 in value.Children.Values)
			{
				value2.Children?.ClearWpfReferences();
			}
		}
	}
}
