using System;
using Autodesk.Revit.DB;

namespace RevitUtils
{
    /// <summary>
    /// The add-in's own name for a parameter's data type, turned into the Revit API's spec id.
    /// </summary>
    public static class ParamTypeWrapper
    {
        public enum ParamType
        {
            Text,
        }

        /// <summary>
        /// Returns the ForgeTypeId that ExternalDefinitionCreationOptions takes.
        /// </summary>
        public static object ConvertToAPI(ParamType type)
        {
            switch (type)
            {
                case ParamType.Text:
                    return SpecTypeId.String.Text;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
