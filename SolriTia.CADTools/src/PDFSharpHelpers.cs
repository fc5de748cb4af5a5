using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using ProdLib_Common;

namespace ProdLib.PDFTools
{
    public static class PDFSharpHelpers
    {
        private const double PointsPerMillimetre = 72.0 / 25.4;

        /// <summary>
        /// Draws the primitives on the first page of the template (a blank A4 page when there is
        /// no template) and saves the result as targetPath. Drawing units are millimetres from the
        /// page's bottom left corner, y up, as a CAD drawing is laid on paper.
        /// </summary>
        public static void ExportPDFFile(string targetPath, string templatePath, List<DrawingPrimitiveBase> primitives)
        {
            // PDFsharp's Core build resolves no font by itself: Arial and the other Windows
            // fonts come from the Windows font folder.
            if (!GlobalFontSettings.UseWindowsFontsUnderWindows && GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            }
            PdfDocument document;
            if (!string.IsNullOrEmpty(templatePath) && File.Exists(templatePath))
            {
                document = PdfReader.Open(templatePath, PdfDocumentOpenMode.Modify);
            }
            else
            {
                document = new PdfDocument();
                document.AddPage().Size = PdfSharp.PageSize.A4;
            }
            PdfPage page = document.Pages[0];
            double pageHeight = page.Height.Point;
            Func<double, double> X = x => x * PointsPerMillimetre;
            Func<double, double> Y = y => pageHeight - y * PointsPerMillimetre;
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                foreach (DrawingPrimitiveBase primitive in primitives ?? new List<DrawingPrimitiveBase>())
                {
                    XColor color = XColor.FromArgb(primitive.Color.A, primitive.Color.R, primitive.Color.G, primitive.Color.B);
                    XPen pen = new XPen(color, primitive.ScaleWidth ? primitive.LineWidth * PointsPerMillimetre : primitive.LineWidth * 0.5);
                    if (primitive is DrawingLine line)
                    {
                        gfx.DrawLine(pen, X(line.StartPoint.x), Y(line.StartPoint.y), X(line.EndPoint.x), Y(line.EndPoint.y));
                    }
                    else if (primitive is DrawingArc arc)
                    {
                        double r = arc.Radius * PointsPerMillimetre, sweep = arc.SweepAngle * 180 / Math.PI;
                        // y turns downwards on the page, so the counterclockwise arc starts at its end.
                        gfx.DrawArc(pen, X(arc.CenterPoint.x) - r, Y(arc.CenterPoint.y) - r, 2 * r, 2 * r, -(arc.StartAngle * 180 / Math.PI + sweep), sweep);
                    }
                    else if (primitive is DrawingCircle circle)
                    {
                        double r = circle.Radius * PointsPerMillimetre;
                        if (circle.Fill)
                        {
                            gfx.DrawEllipse(new XSolidBrush(color), X(circle.CenterPoint.x) - r, Y(circle.CenterPoint.y) - r, 2 * r, 2 * r);
                        }
                        else
                        {
                            gfx.DrawEllipse(pen, X(circle.CenterPoint.x) - r, Y(circle.CenterPoint.y) - r, 2 * r, 2 * r);
                        }
                    }
                    else if (primitive is DrawingText text)
                    {
                        XPoint at = new XPoint(X(text.InsertionPoint.x), Y(text.InsertionPoint.y));
                        XGraphicsState state = gfx.Save();
                        gfx.RotateAtTransform(-text.RotationAngle, at);
                        gfx.DrawString(text.Text ?? "", new XFont(text.FontFamily ?? "Arial", text.FontSize * PointsPerMillimetre), new XSolidBrush(color), at);
                        gfx.Restore(state);
                    }
                }
            }
            document.Save(targetPath);
        }
    }
}
