// Stand-in for SvgNet's GDI-style drawing interface and its GDI+ implementation: only the members SolriTia.CADTools calls.
using System.Drawing;

namespace SvgNet.SvgGdi
{
    /// <summary>
    /// The drawing calls of System.Drawing.Graphics, so one routine draws on a bitmap or into an SVG.
    /// Angles in degrees, clockwise on screen (y down), as GDI+ takes them.
    /// </summary>
    public interface IGraphics
    {
        void TranslateTransform(float dx, float dy);

        void ScaleTransform(float sx, float sy);

        void RotateTransform(float angle);

        void DrawLine(Pen pen, float x1, float y1, float x2, float y2);

        void DrawArc(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle);

        void DrawEllipse(Pen pen, float x, float y, float width, float height);

        void FillEllipse(Brush brush, float x, float y, float width, float height);

        void DrawString(string s, Font font, Brush brush, float x, float y);
    }

    /// <summary>
    /// Hands each call on to a System.Drawing.Graphics.
    /// </summary>
    public class GdiGraphics : IGraphics
    {
        private readonly Graphics _g;

        public GdiGraphics(Graphics g)
        {
            _g = g;
        }

        public void TranslateTransform(float dx, float dy) { _g.TranslateTransform(dx, dy); }

        public void ScaleTransform(float sx, float sy) { _g.ScaleTransform(sx, sy); }

        public void RotateTransform(float angle) { _g.RotateTransform(angle); }

        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2) { _g.DrawLine(pen, x1, y1, x2, y2); }

        public void DrawArc(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle) { _g.DrawArc(pen, x, y, width, height, startAngle, sweepAngle); }

        public void DrawEllipse(Pen pen, float x, float y, float width, float height) { _g.DrawEllipse(pen, x, y, width, height); }

        public void FillEllipse(Brush brush, float x, float y, float width, float height) { _g.FillEllipse(brush, x, y, width, height); }

        public void DrawString(string s, Font font, Brush brush, float x, float y) { _g.DrawString(s, font, brush, x, y); }
    }
}
