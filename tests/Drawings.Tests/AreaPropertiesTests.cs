/*
 * Checks CrossSection.SolveAreaProperties against closed-form results for polygon outlines built
 * in code. A hollow rectangle tests that an Inside face is subtracted whichever way each outline
 * winds. An equal-leg L tests the product of inertia and the principal axes. Each test sets
 * Shapes, calls the solver once and then reads area, centroid, second moments, radii, section
 * moduli and principal values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProdLib_Common;
using Xunit;

// CrossSection.SolveAreaProperties, as ElreRia.Helpers.SolveAreaProperties reads it after the
// shape script. Every drawing class holds a WPF Color, so the script run itself cannot load here.
public class AreaPropertiesTests
{
    /// <summary>
    /// Lists the corners counterclockwise in a y-up frame, (x1,y1) → (x2,y1) → (x2,y2) → (x1,y2).
    /// Reversing the list makes the same rectangle clockwise, so only the winding changes and the
    /// geometry stays the same.
    /// </summary>
    private static Shape2D Rectangle(double x1, double y1, double x2, double y2, bool clockwise, Shape2D.FaceNormalDirections face)
    {
        List<Point2D> points = new List<Point2D> { new Point2D(x1, y1), new Point2D(x2, y1), new Point2D(x2, y2), new Point2D(x1, y2) };
        if (clockwise)
        {
            points.Reverse();
        }
        return new Shape2D(points, face);
    }

    /// <summary>
    /// The two cases swap the windings of the outline and the hole, and both must give the same
    /// numbers. The hole's subtraction therefore has to follow the Inside face, whichever way the
    /// outline winds.
    /// </summary>
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void HollowRectangle_HoleIsSubtractedWhateverTheWinding(bool outerClockwise, bool holeClockwise)
    {
        // 100 x 200 with a centred 60 x 160 hole.
        CrossSection cs = new CrossSection();
        cs.Shapes = new List<Shape2D>
        {
            Rectangle(0, 0, 100, 200, outerClockwise, Shape2D.FaceNormalDirections.Outside),
            Rectangle(20, 20, 80, 180, holeClockwise, Shape2D.FaceNormalDirections.Inside)
        };
        cs.SolveAreaProperties(true, true, true);

        // Iy = b·h³/12 about the horizontal centroid axis, with h = 200 measured along y:
        // 66,666,666.7 − 20,480,000 = 46,186,666.7.
        double iy = 100 * Math.Pow(200, 3) / 12 - 60 * Math.Pow(160, 3) / 12;
        // Iz swaps the sides: 200·100³/12 − 160·60³/12 = 16,666,666.7 − 2,880,000 = 13,786,666.7.
        double iz = 200 * Math.Pow(100, 3) / 12 - 160 * Math.Pow(60, 3) / 12;
        // 100·200 − 60·160 = 20,000 − 9,600.
        Assert.Equal(10400, cs.Area, 6);
        Assert.Equal(50, cs.CenterOfGravity.x, 9);
        Assert.Equal(100, cs.CenterOfGravity.y, 9);
        Assert.Equal(iy, cs.Iy, 3);
        Assert.Equal(iz, cs.Iz, 3);
        Assert.Equal(0, cs.Iyz, 3);
        Assert.Equal(iy + iz, cs.Ip, 3);
        Assert.Equal(Math.Sqrt(iy / 10400), cs.RadY, 9);
        Assert.Equal(Math.Sqrt(iz / 10400), cs.RadZ, 9);
        // Each section modulus divides by the distance to the farthest fibre: half of 200 for Wy
        // and half of 100 for Wz.
        Assert.Equal(iy / 100, cs.Wy, 3);
        Assert.Equal(iz / 50, cs.Wz, 3);
        // Both axes of symmetry are principal axes, so I1 and I2 equal Iy and Iz and Theta is
        // zero.
        Assert.Equal(iy, cs.I1, 3);
        Assert.Equal(iz, cs.I2, 3);
        Assert.Equal(0, cs.Theta, 9);
    }

    [Fact]
    public void EqualLegAngle_PrincipalAxesLieAt45Degrees()
    {
        // L 100 x 100 x 10, legs along +x and +y.
        CrossSection cs = new CrossSection();
        cs.Shapes = new List<Shape2D> { new Shape2D(new List<Point2D> { new Point2D(0, 0), new Point2D(100, 0), new Point2D(100, 10), new Point2D(10, 10), new Point2D(10, 100), new Point2D(0, 100) }) };
        cs.SolveAreaProperties(true, true, true);

        // The L splits into a 100 × 10 leg (area 1000, centroid at x = 50) and a 10 × 90 leg (area
        // 900, centroid at x = 5). This gives c = 54,500 / 1,900 ≈ 28.68, and by symmetry the same
        // value for y.
        double c = (1000 * 50 + 900 * 5) / 1900.0;
        // Iy is first taken about the base line, 100·10³/3 for the flat leg plus 10·(100³ − 10³)/3
        // for the upright leg between y = 10 and y = 100. The parallel-axis term 1900·c² then
        // moves it to the centroid, giving about 1.80e6.
        double i = 100 * Math.Pow(10, 3) / 3 + 10 * (Math.Pow(100, 3) - Math.Pow(10, 3)) / 3 - 1900 * c * c;
        // ∫xy over a rectangle anchored at x = 0 is x²/2 · y²/2 between its limits. Subtracting
        // A·cx·cy leaves about −1.07e6, which is negative because the legs lie in the second and
        // fourth quadrants about the centroid.
        double iyz = 100.0 * 100 / 2 * 10 * 10 / 2 + 10.0 * 10 / 2 * (100 * 100 - 10 * 10) / 2 - 1900 * c * c;
        Assert.Equal(1900, cs.Area, 6);
        Assert.Equal(c, cs.CenterOfGravity.x, 9);
        Assert.Equal(i, cs.Iy, 3);
        Assert.Equal(iyz, cs.Iyz, 3);
        // Because Iy equals Iz, the principal values are i ∓ iyz and the axes turn 45°. With iyz
        // negative, I1 = i − iyz is the larger of the two.
        Assert.Equal(i - iyz, cs.I1, 3);
        Assert.Equal(i + iyz, cs.I2, 3);
        Assert.Equal(1.0, Math.Tan(cs.Theta), 9);
        // The top fibre of the upright leg lies 100 − c ≈ 71.3 above the centroid.
        Assert.Equal(i / (100 - c), cs.Wy, 3);
    }
}
