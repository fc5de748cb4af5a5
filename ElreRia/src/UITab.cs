/*
 * Lists the interface tabs that can be named; None comes first, so it is the enum's default zero
 * value.
 */
namespace ElreRia
{
    public enum UITab
    {
        None,
        Documents,
        SavedConfigurations,
        Configurator,
        TabItemInfo,
        ProductCard,
        SpecialFeatures
    }
}
