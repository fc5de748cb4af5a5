// Stand-in for SvgNet's SvgGraphics (GDI-style calls written out as SVG): only the members SolriTia.CADTools calls.
using System;
using System.Drawing;
using System.Globalization;
using System.Security;
using System.Text;

namespace SvgNet.SvgGdi
{
    /// <summary>
    /// Records each drawing call as an SVG element carrying the transform in force when it was
    /// made; WriteSVGString gives the document.
    /// </summary>
    public class SvgGraphics : IGraphics
    {
        private readonly StringBuilder _body = new StringBuilder();

        // The current transform, x' = a*x + c*y + e, y' = b*x + d*y + f.
        private double _a = 1, _b, _c, _d = 1, _e, _f;

        public void TranslateTransform(float dx, float dy)
        {
            _e += _a * dx + _c * dy;
            _f += _b * dx + _d * dy;
        }

        public void ScaleTransform(float sx, float sy)
        {
            _a *= sx; _b *= sx;
            _c *= sy; _d *= sy;
        }

        public void RotateTransform(float angle)
        {
            double r = angle * Math.PI / 180.0, cos = Math.Cos(r), sin = Math.Sin(r);
            double a = _a * cos + _c * sin, b = _b * cos + _d * sin;
            _c = _c * cos - _a * sin;
            _d = _d * cos - _b * sin;
            _a = a;
            _b = b;
        }

        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
        {
            Add("<line x1=\"" + N(x1) + "\" y1=\"" + N(y1) + "\" x2=\"" + N(x2) + "\" y2=\"" + N(y2) + "\"" + Stroke(pen) + " />");
        }

        public void DrawArc(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            double rx = width / 2.0, ry = height / 2.0, cx = x + rx, cy = y + ry;
            double s = startAngle * Math.PI / 180.0, e = (startAngle + sweepAngle) * Math.PI / 180.0;
            Add("<path d=\"M " + N(cx + rx * Math.Cos(s)) + " " + N(cy + ry * Math.Sin(s)) + " A " + N(rx) + " " + N(ry) + " 0 " + (Math.Abs(sweepAngle) > 180 ? "1" : "0") + " " + (sweepAngle > 0 ? "1" : "0") + " " + N(cx + rx * Math.Cos(e)) + " " + N(cy + ry * Math.Sin(e)) + "\" fill=\"none\"" + Stroke(pen) + " />");
        }

        public void DrawEllipse(Pen pen, float x, float y, float width, float height)
        {
            Add("<ellipse cx=\"" + N(x + width / 2.0) + "\" cy=\"" + N(y + height / 2.0) + "\" rx=\"" + N(width / 2.0) + "\" ry=\"" + N(height / 2.0) + "\" fill=\"none\"" + Stroke(pen) + " />");
        }

        public void FillEllipse(Brush brush, float x, float y, float width, float height)
        {
            Add("<ellipse cx=\"" + N(x + width / 2.0) + "\" cy=\"" + N(y + height / 2.0) + "\" rx=\"" + N(width / 2.0) + "\" ry=\"" + N(height / 2.0) + "\" fill=\"" + C(brush) + "\" />");
        }

        /// <summary>
        /// x, y is the top left of the text, as in GDI+.
        /// </summary>
        public void DrawString(string s, Font font, Brush brush, float x, float y)
        {
            Add("<text x=\"" + N(x) + "\" y=\"" + N(y + font.Size) + "\" font-family=\"" + SecurityElement.Escape(font.OriginalFontName ?? font.Name) + "\" font-size=\"" + N(font.Size) + "\" fill=\"" + C(brush) + "\">" + SecurityElement.Escape(s) + "</text>");
        }

        public string WriteSVGString()
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\">\n" + _body + "</svg>\n";
        }

        private void Add(string element)
        {
            int end = element.EndsWith(" />") ? element.Length - 3 : element.IndexOf('>');
            _body.Append(element.Substring(0, end)).Append(" transform=\"matrix(" + N(_a) + " " + N(_b) + " " + N(_c) + " " + N(_d) + " " + N(_e) + " " + N(_f) + ")\"").Append(element.Substring(end)).Append('\n');
        }

        private static string Stroke(Pen pen)
        {
            return " stroke=\"" + Hex(pen.Color) + "\" stroke-width=\"" + N(pen.Width) + "\"";
        }

        private static string C(Brush brush)
        {
            // Every brush other than SolidBrush fills black here, whereas SvgNet itself writes
            // gradient brushes as SVG gradients.
            return brush is SolidBrush solid ? Hex(solid.Color) : "black";
        }

        private static string Hex(Color color)
        {
            return "#" + color.R.ToString("x2") + color.G.ToString("x2") + color.B.ToString("x2");
        }

        private static string N(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
