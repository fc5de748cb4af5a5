// Stand-in for BricsCAD's Bricscad.Ribbon (BrxMgd): the ribbon palette set that holds the ribbon control.
using Bricscad.Windows;

namespace Bricscad.Ribbon
{
    public static class RibbonServices
    {
        public static PaletteSet RibbonPaletteSet { get; private set; }

        public static PaletteSet CreateRibbonPaletteSet()
        {
            if (RibbonPaletteSet == null)
            {
                RibbonPaletteSet = new PaletteSet("Ribbon");
                ComponentManager.Ribbon = new RibbonControl();
            }
            return RibbonPaletteSet;
        }
    }
}
