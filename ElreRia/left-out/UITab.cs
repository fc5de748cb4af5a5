/*
 * Lists UI tabs; None comes first, so it is the value of any UITab left unset.
 */
namespace ElreRia;

public enum UITab
{
    None,
    Documents,
    SavedConfigurations,
    Configurator
}
