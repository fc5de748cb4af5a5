using System;
using System.Linq;
using System.Xml.Serialization;

namespace ProdLib_Common
{
    // this is a 2d 3x3 matrix object and not part of the occupancy definiton
    // it is used in all 2d transformations
    // three key attributes are the translation - GetTranslation
    // and the x and y vectors Xvector Yvector
    public class clsMatrix2D
    {
        // storage for the 3x3 matrix
        private double[,] p_arrMatrixArray = new double[3, 3];
        public clsMatrix2D()
        {
            this[2, 0] = 0.0;
            this[2, 1] = 0.0;
            // Only the bottom row is set; the 2x2 part starts as zeros, so the new matrix is
            // singular until the axes are set.
            this[2, 2] = 1.0;
        }
        /// <summary>
        /// class constructor from translation Point and two vectors x and y
        /// </summary>
        /// <param name="oTranslation">Point</param>
        /// <param name="oXvector">Vector</param>
        /// <param name="oYvector">Vector</param>
        public clsMatrix2D(Point2D oTranslation, Vector2D oXvector, Vector2D oYvector)
        {
            this[2, 0] = 0.0;
            this[2, 1] = 0.0;
            this[2, 2] = 1.0;
            this.SetTranslation(oTranslation);
            this.SetXvector(oXvector);
            this.SetYvector(oYvector);
        }

        /// <summary>
        /// operator overload to get an item by row and column number
        /// </summary>
        /// <param name="nRow">int</param>
        /// <param name="nColumn">int</param>
        /// <returns>double - the value at that point</returns>
        [XmlIgnore]
        public double this[int nRow, int nColumn]
        {
            //get item
            get { return p_arrMatrixArray[nRow, nColumn]; }
            // set value
            set { p_arrMatrixArray[nRow, nColumn] = value; }
        }

        /// <summary>
        /// return an unit matrix
        /// </summary>
        /// <returns>clsMatrix2D</returns>
        public static clsMatrix2D Identity()
        {
           // Adds the diagonal to the bottom row that the constructor has already set, giving a
           // true identity.
           return new clsMatrix2D { [0, 0] = 1, [1, 1] = 1};
        }

        /// <summary>
        /// sets an object on the matrix at Row/Column
        /// </summary>
        /// <param name="nRow">int</param>
        /// <param name="nColumn">int</param>
        /// <param name="dValue">double</param>
        public void SetItem(int nRow, int nColumn, double dValue)
        {
            this.p_arrMatrixArray[nRow, nColumn] = dValue;
        }

        /// <summary>
        /// returns an item from the matrix at Row/Column
        /// </summary>
        /// <param name="nRow">int</param>
        /// <param name="nColumn">iunt</param>
        /// <returns>double value at that point</returns>
        public double GetItem(int nRow, int nColumn)
        {
            return this.p_arrMatrixArray[nRow, nColumn];
        }

        /// <summary>
        /// returs the Xaxis vector of the matrx
        /// </summary>
        /// <returns>Vector</returns>
        public Vector2D GetXvector()
        {
            return new Vector2D(this.p_arrMatrixArray[0, 0], this.p_arrMatrixArray[1, 0]);
        }

        /// <summary>
        /// sets the Xaxis vector of the matrix
        /// </summary>
        /// <param name="oVector">Vector</param>
        public void SetXvector(Vector2D oVector)
        {
            this.p_arrMatrixArray[0, 0] = oVector.i;
            this.p_arrMatrixArray[1, 0] = oVector.j;
        }

        /// <summary>
        /// returns the Yaxis vector of of the matrix
        /// </summary>
        /// <returns>Vector</returns>
        public Vector2D GetYvector()
        {
            return new Vector2D(this.p_arrMatrixArray[0, 1], this.p_arrMatrixArray[1, 1]);
        }

        /// <summary>
        /// sets the Yaxis vector of the matrix
        /// </summary>
        /// <param name="oVector">Vector</param>
        public void SetYvector(Vector2D oVector)
        {
            this.p_arrMatrixArray[0, 1] = oVector.i;
            this.p_arrMatrixArray[1, 1] = oVector.j;
        }

        /// <summary>
        /// returns the translation of the matrix (Point)
        /// </summary>
        /// <returns>Point</returns>
        public Point2D GetTranslation()
        {
            return new Point2D(this.p_arrMatrixArray[0, 2], this.p_arrMatrixArray[1, 2]);
        }

        /// <summary>
        /// sets the translation of the matrix
        /// </summary>
        /// <param name="oPoint"></param>
        public void SetTranslation(Point2D oPoint)
        {
            this.p_arrMatrixArray[0, 2] = oPoint.x;
            this.p_arrMatrixArray[1, 2] = oPoint.y;
        }

        /// <summary>
        /// returns the inverse of a matrix
        /// </summary>
        /// <returns>clsMatrix2D</returns>
        public clsMatrix2D GetInverse()
        {
            clsMatrix2D result = new clsMatrix2D();
            result[0, 0] = this.p_arrMatrixArray[0, 0];
            // Transposing the 2x2 part inverts it only when the axes are orthonormal, i.e. pure
            // rotation.
            result[0, 1] = this.p_arrMatrixArray[1, 0];
            result[1, 0] = this.p_arrMatrixArray[0, 1];
            result[1, 1] = this.p_arrMatrixArray[1, 1];
            // The new translation is -R^T * t, e.g. with R = identity and t = (3,4), it is
            // (-3,-4).
            result[0, 2] = -(result[0, 0] * this.p_arrMatrixArray[0, 2] + result[0, 1] * this.p_arrMatrixArray[1, 2]);
            result[1, 2] = -(result[1, 0] * this.p_arrMatrixArray[0, 2] + result[1, 1] * this.p_arrMatrixArray[1, 2]);
            return result;
        }

        /// <summary>
        /// returns an rotation matrix
        /// </summary>
        /// <param name="dAngle">double in radians</param>
        /// <returns>clsMatrix2D</returns>
        public static clsMatrix2D GetRotationMatrix(double dAngle)
        {
            clsMatrix2D result = new clsMatrix2D();
            double ss = Math.Sin(dAngle);
            double cc = Math.Cos(dAngle);
            result[0, 0] = cc;
            // With this sign pattern a positive angle maps (1,0) to (cos, -sin), so it turns
            // clockwise in a y-up frame.
            result[0, 1] = ss;
            result[1, 0] = -ss;
            result[1, 1] = cc;
            return result;
        }

        /// <summary>
        /// operator overload - multiplies two matrix's together
        /// </summary>
        /// <param name="oMatrix1">clsMatrix2D</param>
        /// <param name="oMatrix2">clsMatrix2D</param>
        /// <returns>clsMatrix2D</returns>
        public static clsMatrix2D operator *(clsMatrix2D oMatrix1, clsMatrix2D oMatrix2)
        {
            
            clsMatrix2D oResult = new clsMatrix2D();

            // Only rows 0 and 1 are computed; row 2 keeps the (0,0,1) set by the constructor, so
            // the product stays affine.
            for (int i = 0; i <= 1; i++)
            {
                for (int ii = 0; ii <= 2; ii++)
                {
                    oResult[i, ii] = 0.0;
                    for (int j = 0; j <= 2; j++)
                    {
                        oResult[i, ii] = oResult[i, ii] + oMatrix1[i, j] * oMatrix2[j, ii];
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// operator overload multiplies a matrix by a vector
        /// </summary>
        /// <param name="oMatrix"></param>
        /// <param name="oVector"></param>
        /// <returns></returns>
        public static Vector2D operator *(clsMatrix2D oMatrix, Vector2D oVector)
        {
            // Vectors use only the 2x2 part and ignore the translation, so directions are rotated
            // but not shifted.
            Vector2D result = new Vector2D()
            {
                m_i = oMatrix.p_arrMatrixArray[0, 0]*oVector.m_i+oMatrix.p_arrMatrixArray[0, 1]*oVector.m_j,
                m_j = oMatrix.p_arrMatrixArray[1, 0] * oVector.m_i + oMatrix.p_arrMatrixArray[1, 1] * oVector.m_j
            };
            return result;

        }

        /// <summary>
        /// operator overload - multiplies a matrix by a point
        /// </summary>
        /// <param name="oMatrix"></param>
        /// <param name="oPoint"></param>
        /// <returns>Point</returns>
        public static Point2D operator *(clsMatrix2D oMatrix, Point2D oPoint)
        {
            // Points take the translation as well, e.g. identity with t = (3,4) maps (1,1) to
            // (4,5).
            Point2D result = new Point2D()
            {
                m_x = oMatrix.p_arrMatrixArray[0, 0]*oPoint.m_x+oMatrix.p_arrMatrixArray[0, 1]*oPoint.m_y+oMatrix.p_arrMatrixArray[0, 2],
                 m_y= oMatrix.p_arrMatrixArray[1, 0] * oPoint.m_x + oMatrix.p_arrMatrixArray[1, 1] * oPoint.m_y + oMatrix.p_arrMatrixArray[1, 2]
            };
            return result;
        }
    }
}
