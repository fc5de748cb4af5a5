/*
 * Stores a Revit element id as a long where zero means no id, so GetRevitId returns null instead
 * of an ElementId for zero.
 */
using Autodesk.Revit.DB;

namespace RevitUtils
{
    public class ElementIdWrapper
    {
        public long _id;

        public bool IsNull()
        {
            return _id == 0;
        }

        public ElementId GetRevitId()
        {
            if (_id != 0)
            {
                return new ElementId(_id);
            }
            return null;
        }

        public void SetRevitId(ElementId id)
        {
            _id = id.Value;
        }
    }
}
