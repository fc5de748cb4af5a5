using SvgNet.SvgGdi;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using ProdLib_Common;

namespace SolriTia.CADTools
{
    public static class GDIHelpers
    {
        /// <summary>
        /// A PNG of width by height pixels, white, with the drawing centred and fitted into nine
        /// tenths of it, y up. The stream is at its start.
        /// </summary>
        public static Stream GetShapePNGContents(List<DrawingPrimitiveBase> shapePrimitives, int width, int height)
        {
            MemoryStream stream = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    GdiGraphics graph = new GdiGraphics(g);
                    graph.TranslateTransform(width / 2f, height / 2f);
                    graph.ScaleTransform(1, -1);
                    IGraphicsHelpers.AddDrawingPrimitivesToGraph(shapePrimitives, graph, width * 0.9f, height * 0.9f, new Point(0, 0));
                }
                bitmap.Save(stream, ImageFormat.Png);
            }
            stream.Position = 0;
            return stream;
        }
    }
}
