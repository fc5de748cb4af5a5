/*
 * Turns a list of drawing primitives into SVG text: the origin is moved to the given center, text
 * is drawn first, then shapes are drawn under a vertical flip, and the graphics object is
 * serialized to a string.
 */
using SvgNet.SvgGdi;
using System.Collections.Generic;
using System.Drawing;
using netDxf.Tables;

namespace SolriTia.CADTools
{
    public class SVGHelpers
    {
        public static SvgGraphics _CreateSVGGraphFromDrawingPrimitives(List<ProdLib_Common.DrawingPrimitiveBase> shapePrimitives, int centerPointX, int centerPointY)
        {
            SvgGraphics svgGraph = new SvgGraphics();

            // Done first so text and shapes share the same center origin.
            svgGraph.TranslateTransform(centerPointX, centerPointY);

            // 添加文字
            IGraphicsHelpers.AddTextToGraph(shapePrimitives, svgGraph);

            // Applied only after the text, so text stays upright while the shapes drawn next are
            // mirrored vertically.
            svgGraph.ScaleTransform(1, -1);
            // 添加图形-dxf反过来的，怀疑是wpf的oy轴和dxf差了180度，所以写死两个参数，背离了此函数作用
            IGraphicsHelpers.AddDrawingPrimitivesToGraph(shapePrimitives, svgGraph, par_scaleX: 666, par_scaleY: 666, par_startPoint: new Point(0, 0));
            return svgGraph;
        }

        public static string GetShapeSVGContent(List<ProdLib_Common.DrawingPrimitiveBase> shapePrimitives, int centerPoinX, int centerPointY)
        {
            var loc_svgGraph = _CreateSVGGraphFromDrawingPrimitives(shapePrimitives, centerPoinX, centerPointY);
            var loc_content = loc_svgGraph.WriteSVGString();

            return loc_content;
        }
    }
}
