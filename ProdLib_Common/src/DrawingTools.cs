namespace ProdLib_Common.Drawing
{
    public static class DrawingTools
    {
        /// <summary>
        /// Brings an angle in radians into [0, 2π), e.g. -π/2 gives 3π/2 and 5π/2 gives π/2.
        /// </summary>
        public static double Normalize_0_2PI(double dAngleRadians)
        {
            double twoPi = 2.0 * System.Math.PI;
            double result = dAngleRadians % twoPi;
            if (result < 0.0)
            {
                result += twoPi;
            }
            return result >= twoPi ? 0.0 : result;
        }
    }
}
