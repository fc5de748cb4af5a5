/*
 * Builds a column of hatch pattern from arcs and tangent lines, then trims it with two rectangular
 * outlines. Fill works out how far each arc sweeps from the spacing of two circle centers. It then
 * stacks rows of two arcs at steps of 2r in y and links them with lines whose ends come from
 * GetArcEndPoint. It passes the whole list to ShapeCutter.Cut twice, once per rectangle, and
 * returns the result of the second cut. intersect solves a line against a circle with the
 * quadratic formula.
 */
using System;
using System.Collections.Generic;

namespace ProdLib_Common
{
    public class Hatch
    {
        /// <summary>
        /// b is the x offset between the two arc columns and r the arc radius; height sets the row
        /// count and the lower rectangle, while width only sizes the cutting rectangles.
        /// </summary>
        public List<DrawingPrimitiveBase> Fill(Point2D startpoint, double b, double r, double width, double height)
        {
            List<DrawingPrimitiveBase> armature = new List<DrawingPrimitiveBase>();

            //圆心距离
            double sketch_l = r;

            // Circle a sits r left of the start point, and b1 sits b further left and r further in
            // y, so the distance between their centers is sqrt(r²+b²), which is L below.
            DrawingCircle a = new DrawingCircle();
            a.CenterPoint = new Point2D(startpoint.x - r, startpoint.y);
            a.Radius = r;
            DrawingCircle b1 = new DrawingCircle();
            b1.CenterPoint = new Point2D(a.CenterPoint.x - b, startpoint.y + sketch_l);
            b1.Radius = r;

            //弧形弧度
            double L = Math.Sqrt(Math.Pow(r, 2) + Math.Pow(b, 2));
            // alpha is the angle of the internal common tangent of two radius-r circles L apart,
            // and beta is the tilt of the line joining their centers; Acos gives NaN when 2r
            // exceeds L, so b must be at least r·sqrt(3). Example: r=1, b=2 gives L≈2.236,
            // alpha≈beta≈0.4636, arcradian≈0.6435.
            double alpha = Math.Acos(2 * r / L);
            double beta = Math.Acos(b / L);
            double arcradian = Math.PI / 2 - alpha - beta;

            //纵向图案个数
            double Hnumber = height / (r * 2);

            #region 绘制图案边框

            //画弧形
            DrawingArc arc = new DrawingArc();
            arc.CenterPoint = new Point2D(a.CenterPoint.x, a.CenterPoint.y + r * 2 * 0);
            arc.Radius = r;
            arc.StartAngle = -Math.PI / 2 - arcradian;
            arc.EndAngle = Math.PI / 2 + arcradian;
            // arc2 starts one row back (y shifted by -2r), so that on the first pass l1 can link
            // its start point to the first arc's start point.
            DrawingArc arc2 = new DrawingArc();
            arc2.CenterPoint = new Point2D(b1.CenterPoint.x, b1.CenterPoint.y + r * 2 * (-1));
            arc2.Radius = r;
            arc2.StartAngle = Math.PI / 2 - arcradian;
            arc2.EndAngle = Math.PI * 3 / 2 + arcradian;

            // The loop runs ceil(height/2r) times; for example height=5 and r=1 give Hnumber=2.5
            // and rows i=0, 1, 2.
            for (int i = 0; i < Hnumber; i++)
            {

                arc = new DrawingArc();
                arc.CenterPoint = new Point2D(a.CenterPoint.x, a.CenterPoint.y + r * 2 * i);
                arc.Radius = r;
                arc.StartAngle = -Math.PI / 2 - arcradian;
                arc.EndAngle = Math.PI / 2 + arcradian;
                armature.Add(arc);

                DrawingLine l1 = new DrawingLine();
                // l1 joins the previous row's arc2 start to this row's arc start, so each row adds
                // arc, line, arc2, line in that order.
                l1.StartPoint = GetArcEndPoint(arc2, arc2.StartAngle);
                l1.EndPoint = GetArcEndPoint(arc, arc.StartAngle);
                armature.Add(l1);

                arc2 = new DrawingArc();
                arc2.CenterPoint = new Point2D(b1.CenterPoint.x, b1.CenterPoint.y + r * 2 * i);
                arc2.Radius = r;
                arc2.StartAngle = Math.PI / 2 - arcradian;
                arc2.EndAngle = Math.PI * 3 / 2 + arcradian;
                armature.Add(arc2);

                DrawingLine l = new DrawingLine();
                // With r=1 and b=2, this line runs from (-0.6,0.8) to (-1.4,0.2) relative to a;
                // its direction (-0.8,-0.6) is perpendicular to both radii, so it is tangent to
                // both arcs.
                l.StartPoint = GetArcEndPoint(arc, arc.EndAngle);
                l.EndPoint = GetArcEndPoint(arc2, arc2.EndAngle);
                armature.Add(l);
            }

            #endregion/////绘制图案边框

            // 外围边框裁剪

            //上小边cut_line
            List<DrawingPrimitiveBase> cut_upper = new List<DrawingPrimitiveBase>();
            // A closed rectangle spanning x from startpoint.x+10 to startpoint.x-width-10 and y
            // from startpoint.y to startpoint.y-r-10, which covers the first arc where it bulges r
            // past startpoint.y.
            var cut_upper_start = new DrawingLine(new Point2D(startpoint.x + 10, startpoint.y), new Point2D(startpoint.x + 10, startpoint.y - r - 10));//起始点
            var cut_upper_l = new DrawingLine(cut_upper_start.EndPoint, new Point2D(startpoint.x - width - 10, startpoint.y - r - 10));//左边线
            var cut_upper_b = new DrawingLine(cut_upper_l.EndPoint, new Point2D(cut_upper_l.EndPoint.x, cut_upper_start.StartPoint.y));//下边线
            var cut_upper_r = new DrawingLine(cut_upper_b.EndPoint, cut_upper_start.StartPoint);//右边线
            cut_upper.AddRange(new List<DrawingPrimitiveBase>() { cut_upper_start, cut_upper_l, cut_upper_b, cut_upper_r });//上小边

            //执行上测裁剪
            var chaikai_upper = new ShapeCutter();
            // Cut's result replaces armature, so the lower cut works on output the upper cut has
            // already trimmed.
            armature = chaikai_upper.Cut(new List<List<DrawingPrimitiveBase>>() { cut_upper }, new List<List<DrawingPrimitiveBase>>() { armature }, false);

            //下边线cut_line
            List<DrawingPrimitiveBase> cut_lower = new List<DrawingPrimitiveBase>();
            // This mirrors the upper rectangle on the far side, spanning y from
            // startpoint.y+height to startpoint.y+height+r+10.
            var cut_lower_start = new DrawingLine(new Point2D(startpoint.x + 10, startpoint.y + height), new Point2D(startpoint.x + 10, startpoint.y + height + r + 10));//起始点
            var cut_lower_r = new DrawingLine(cut_lower_start.EndPoint, new Point2D(startpoint.x - width - 10, startpoint.y + height + r + 10));//右边线
            var cut_lower_t = new DrawingLine(cut_lower_r.EndPoint, new Point2D(cut_lower_r.EndPoint.x, cut_lower_start.StartPoint.y));//上边线
            var cut_lower_l = new DrawingLine(cut_lower_t.EndPoint, cut_lower_start.StartPoint);//左边线
            cut_lower.AddRange(new List<DrawingPrimitiveBase>() { cut_lower_start, cut_lower_r, cut_lower_t, cut_lower_l });//下小边

            //执行下边裁剪
            var chaikai_lower = new ShapeCutter();
            armature = chaikai_lower.Cut(new List<List<DrawingPrimitiveBase>>() { cut_lower }, new List<List<DrawingPrimitiveBase>>() { armature }, false);

            return armature;
        }
        /// <summary>
        /// 画斜排的线
        /// </summary>
        /// <param name="startpoint"></param>
        /// <param name="endpoint"></param>
        /// <returns></returns>
        public List<DrawingPrimitiveBase> Fill(Point2D startpoint, Point2D endpoint)
        {
            return null;
        }
        //求弧上角度对应的点  tip：角度为弧度制
        public Point2D GetArcEndPoint(DrawingArc arc, double angle)
        {
            //计算弧上角度对应点 x,y

            double x = arc.CenterPoint.x + arc.Radius * Math.Cos(angle);
            // Angles are in radians from +x; for example, center (0,0), radius 2 and angle π/2
            // give about (0,2).
            double y = arc.CenterPoint.y + arc.Radius * Math.Sin(angle);
            return new Point2D(x, y);
        }

        /// <summary>
        /// 求直线与圆的交点
        /// </summary>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        /// <param name="radius"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        private Point2D intersect(double cx, double cy, double radius, Point2D point1, Point2D point2)
        {
            //计算直线方向向量
            double x1 = point2.x - point1.x;
            double y1 = point2.y - point1.y;

            // Substituting point1 + t·(x1,y1) into the circle equation gives A t² + B t + C = 0,
            // where t=0 is point1 and t=1 is point2.
            double A = x1 * x1 + y1 * y1;
            double B = 2 * (x1 * (point1.x - cx) + y1 * (point1.y - cy));
            double C = (point1.x - cx) * (point1.x - cx) + (point1.y - cy) * (point1.y - cy) - radius * radius;

            double det = B * B - 4 * A * C;

            // An A this close to zero means the two points nearly coincide and give no direction;
            // a negative discriminant means the line misses the circle.
            if ((A <= 0.0000001) || (det < 0))
            {
                // No real solutions.
                return null;
            }
            else if (det == 0)
            {
                // One solution.
                double t = -B / (2 * A);
                return new Point2D(point1.x + t * x1, point1.y + t * y1);
            }
            else
            {
                // Two solutions.
                var t = (float)((-B - Math.Sqrt(det)) / (2 * A));
                return new Point2D(point1.x + t * x1, point1.y + t * y1);
            }
        }

    }
}
