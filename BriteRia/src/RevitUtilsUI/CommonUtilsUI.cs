using System.Linq;
using Autodesk.Revit.UI;

namespace RevitUtilsUI
{
    public class CommonUtilsUI
    {
        /// <summary>
        /// The characters that Revit does not accept in the name of a type.
        /// </summary>
        public static readonly char[] ProhibitedTypeNameCharacters = { '\\', ':', '{', '}', '[', ']', '|', ';', '<', '>', '?', '`', '~' };

        /// <summary>
        /// Replaces each prohibited character with '_' and, when any was found, tells the user the
        /// name that is used instead.
        /// </summary>
        public static bool ReplaceProhibitedCharactersInTypeName_ShowMessage(ref string typename)
        {
            if (typename == null || typename.IndexOfAny(ProhibitedTypeNameCharacters) < 0)
                return false;
            string original = typename;
            typename = new string(typename.Select(c => ProhibitedTypeNameCharacters.Contains(c) ? '_' : c).ToArray());
            TaskDialog.Show("ProdLib", "The type name \"" + original + "\" holds characters that Revit does not allow in names. It is inserted as \"" + typename + "\".");
            return true;
        }
    }
}
