namespace ProdLib_Common
{
    public static class Delimiters
    {
        /// <summary>
        /// Separates name and value in a "name=value" parameter line.
        /// </summary>
        public const string ParameterPair = "=";
    }
}
