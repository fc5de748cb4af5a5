/*
 * A mutable point of three doubles; the parameterless constructor leaves x, y and z at zero, and
 * AsVector3D builds a new vector from them.
 */
namespace ProdLib_Common
{
    public class clsPoint3D
    {
        public clsPoint3D()
        {
        }

        public clsPoint3D(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }

        public Vector3D AsVector3D()
        {
            return new Vector3D(x, y, z);
        }
    }
}
