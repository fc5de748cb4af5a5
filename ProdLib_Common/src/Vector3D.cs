/*
 * A plain 3D vector: public components with matching lowercase properties.
 */
namespace ProdLib_Common
{
    public class Vector3D
    {
        public double m_i;
        public double m_j;
        public double m_k;

        public Vector3D()
        {
        }

        public Vector3D(double i, double j, double k)
        {
            m_i = i;
            m_j = j;
            m_k = k;
        }

        public double i { get { return m_i; } set { m_i = value; } }
        public double j { get { return m_j; } set { m_j = value; } }
        public double k { get { return m_k; } set { m_k = value; } }

        /// <summary>
        /// Gives a new point with the same three components, i, j and k becoming its coordinates.
        /// </summary>
        public clsPoint3D AsPoint3D()
        {
            return new clsPoint3D(m_i, m_j, m_k);
        }
    }
}
