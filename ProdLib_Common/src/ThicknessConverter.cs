namespace ProdLib_Common
{
    /// <summary>
    /// Named by the catalogue window so that its own ThicknessConverter name does not clash with
    /// the WPF one; it has no members.
    /// </summary>
    public static class ThicknessConverter
    {
    }
}
