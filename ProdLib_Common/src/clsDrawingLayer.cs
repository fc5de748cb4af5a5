/*
 * Holds one settable name; the DXF helpers copy layer names through it.
 */
namespace ProdLib_Common
{
    public class clsDrawingLayer
    {
        public string Name { get; set; }
    }
}
