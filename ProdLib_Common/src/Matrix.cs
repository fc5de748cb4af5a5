namespace ProdLib_Common
{
    /// <summary>
    /// The library's 2D transformation matrix under its short name.
    /// </summary>
    public class Matrix : clsMatrix2D
    {
    }
}
