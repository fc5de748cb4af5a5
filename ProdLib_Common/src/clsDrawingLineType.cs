/*
 * Holds a single settable line type name and nothing else.
 */
namespace ProdLib_Common
{
    public class clsDrawingLineType
    {
        public string Name { get; set; }
    }
}
