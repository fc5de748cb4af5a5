using System;
using Autodesk.Revit.DB;

namespace RevitUtils
{
    /// <summary>
    /// Names a type element by class and name, with an id filled in later by UpdateId.
    /// </summary>
    public class ElementRef
    {
        public Type _type;
        public string _typeName;
        public ElementIdWrapper _id;

        public ElementRef(Type type, string name, ElementIdWrapper id = null)
        {
            _type = type;
            _typeName = name;
            _id = id;
        }

        /// <summary>
        /// Looks the type up by name in the given document. Returns false and leaves the id
        /// unchanged when no ElementType has that name. A null wrapper is made when the type is found.
        /// </summary>
        public bool UpdateId(Document doc)
        {
            ElementType elemType = CommonUtils.FindElementByName(doc, _typeName, _type ?? typeof(ElementType)) as ElementType;
            if (elemType != null)
            {
                if (_id == null)
                    _id = new ElementIdWrapper();
                _id.SetRevitId(elemType.Id);
                return true;
            }
            return false;
        }
    }
}
