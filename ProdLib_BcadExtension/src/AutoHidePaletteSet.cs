using Bricscad.Windows;

namespace ProdLib_BcadExtension
{
    /// <summary>The ProdLib Libraries palette: a palette set that offers auto-hide (roll-up) beside close.</summary>
    public class AutoHidePaletteSet : PaletteSet
    {
        public AutoHidePaletteSet(string name) : base(name)
        {
            Style = PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton | PaletteSetStyles.ShowPropertiesMenu;
        }
    }
}
