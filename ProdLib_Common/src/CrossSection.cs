using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ProdLib_Common
{
    /// <summary>
    /// A cross-section made of closed outlines: Outside shapes bound material, Inside shapes are
    /// holes. The axes follow the section convention: the drawing's x is y, its y is z.
    /// </summary>
    public class CrossSection
    {
        /// <summary>
        /// What a shape script gives for one output file type: its name, the template it is drawn
        /// on ("" when there is none) and the drawing primitives.
        /// </summary>
        public struct Output
        {
            public string _crosssectioname;
            public string _templatePath;
            public List<DrawingPrimitiveBase> _drawingprimitives;
        }

        /// <summary>
        /// The reserved parameter through which a script learns whether its default-visibility
        /// rules are to be ignored (previews show every primitive).
        /// </summary>
        public const string IgnoreDefaultVisibilityParameter = "__IGNOREDEFAULTVISIBILITY__";

        private static readonly Dictionary<string, KeyValuePair<DateTime, Assembly>> _loadedScripts = new Dictionary<string, KeyValuePair<DateTime, Assembly>>();

        public List<Shape2D> Shapes { get; set; }

        public double Area { get; private set; }

        public Point2D CenterOfGravity { get; private set; }

        public double Iy { get; private set; }

        public double Iz { get; private set; }

        public double Iyz { get; private set; }

        public double Ip { get; private set; }

        public double I1 { get; private set; }

        public double I2 { get; private set; }

        /// <summary>
        /// The angle in radians from the y axis to the principal axis of I1.
        /// </summary>
        public double Theta { get; private set; }

        public double RadY { get; private set; }

        public double RadZ { get; private set; }

        public double Rad1 { get; private set; }

        public double Rad2 { get; private set; }

        public double Wy { get; private set; }

        public double Wz { get; private set; }

        public CrossSection()
        {
            Shapes = new List<Shape2D>();
            CenterOfGravity = new Point2D(0, 0);
        }

        /// <summary>
        /// Area and centre of gravity are always solved; the second moments about the centroid
        /// (Iy, Iz, Iyz, Ip and the radii iy, iz), the principal ones (I1, I2, Theta, i1, i2) and
        /// the elastic section moduli (Wy, Wz, from the farthest outline point) as asked. Each
        /// outline counts by its absolute area, holes subtracted, whatever its winding.
        /// </summary>
        public void SolveAreaProperties(bool solveMomentsOfInertia, bool solvePrincipalAxes, bool solveSectionModuli)
        {
            double a = 0, sy = 0, sz = 0, iyy = 0, izz = 0, iyz = 0;
            foreach (Shape2D shape in Shapes ?? new List<Shape2D>())
            {
                List<Point2D> p = shape.Points;
                double sa = 0, ssy = 0, ssz = 0, siyy = 0, sizz = 0, siyz = 0;
                for (int i = 0; i < p.Count; i++)
                {
                    Point2D p0 = p[i];
                    Point2D p1 = p[(i + 1) % p.Count];
                    double c = p0.x * p1.y - p1.x * p0.y;
                    sa += c / 2.0;
                    ssy += (p0.x + p1.x) * c / 6.0;
                    ssz += (p0.y + p1.y) * c / 6.0;
                    siyy += (p0.y * p0.y + p0.y * p1.y + p1.y * p1.y) * c / 12.0;
                    sizz += (p0.x * p0.x + p0.x * p1.x + p1.x * p1.x) * c / 12.0;
                    siyz += (p0.x * p1.y + 2 * p0.x * p0.y + 2 * p1.x * p1.y + p1.x * p0.y) * c / 24.0;
                }
                // A clockwise outline gives negative integrals: its sign is turned so that an
                // Outside shape adds and an Inside shape subtracts.
                double sign = (sa < 0 ? -1 : 1) * (shape.FaceNormalDirection == Shape2D.FaceNormalDirections.Inside ? -1 : 1);
                a += sign * sa;
                sy += sign * ssy;
                sz += sign * ssz;
                iyy += sign * siyy;
                izz += sign * sizz;
                iyz += sign * siyz;
            }
            Area = a;
            CenterOfGravity = a == 0 ? new Point2D(0, 0) : new Point2D(sy / a, sz / a);
            if (solveMomentsOfInertia || solvePrincipalAxes || solveSectionModuli)
            {
                Iy = iyy - a * CenterOfGravity.y * CenterOfGravity.y;
                Iz = izz - a * CenterOfGravity.x * CenterOfGravity.x;
                Iyz = iyz - a * CenterOfGravity.x * CenterOfGravity.y;
                Ip = Iy + Iz;
                RadY = Math.Sqrt(Iy / a);
                RadZ = Math.Sqrt(Iz / a);
            }
            if (solvePrincipalAxes)
            {
                double mean = (Iy + Iz) / 2.0;
                double radius = Math.Sqrt((Iy - Iz) * (Iy - Iz) / 4.0 + Iyz * Iyz);
                I1 = mean + radius;
                I2 = mean - radius;
                Theta = 0.5 * Math.Atan2(-2.0 * Iyz, Iy - Iz);
                Rad1 = Math.Sqrt(I1 / a);
                Rad2 = Math.Sqrt(I2 / a);
            }
            if (solveSectionModuli)
            {
                List<Point2D> outline = (Shapes ?? new List<Shape2D>()).Where(s => s.FaceNormalDirection == Shape2D.FaceNormalDirections.Outside).SelectMany(s => s.Points).ToList();
                double maxZ = outline.Count == 0 ? 0 : outline.Max(pt => Math.Abs(pt.y - CenterOfGravity.y));
                double maxY = outline.Count == 0 ? 0 : outline.Max(pt => Math.Abs(pt.x - CenterOfGravity.x));
                Wy = Iy / maxZ;
                Wz = Iz / maxY;
            }
        }

        /// <summary>
        /// Runs the shape script &lt;directory&gt;\&lt;filename&gt;.cs or .vb: it is compiled with
        /// clsCodedomCompiler into &lt;filename&gt;.dll beside it (kept while it is newer than the
        /// source, unless forceRecompile). For a supplier that requires signing the shipped,
        /// signed &lt;filename&gt;.dll is verified and run instead, never a fresh compile. Each
        /// class of the script that implements ICrossSectionExtension gives the shapes,
        /// and one that implements IDrawingExtension the drawing primitives, from the parameters
        /// (plus IgnoreDefaultVisibilityParameter). Without drawing primitives the outlines of the
        /// shapes are drawn. Texts found in localizedTranslations are translated. crossSectionName
        /// is the script's name. Returns "" or the error.
        /// </summary>
        public static string ReadShapesAndDrawingPrimitives(string filename, string directory, Dictionary<string, object> parameters, bool forceRecompile, bool ignoreDefaultVisibility, Dictionary<string, string> localizedTranslations, bool requiresSigning, out List<Shape2D> shapes, out List<DrawingPrimitiveBase> drawingPrimitives, out string crossSectionName)
        {
            shapes = null;
            drawingPrimitives = null;
            crossSectionName = filename;
            Assembly script;
            string error = LoadScript(filename, directory, forceRecompile, requiresSigning, out script);
            if (error != "")
            {
                return error;
            }
            Dictionary<string, object> scriptParameters = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            scriptParameters[IgnoreDefaultVisibilityParameter] = ignoreDefaultVisibility;
            bool found = false;
            try
            {
                foreach (Type type in script.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
                {
                    bool isShapes = typeof(ICrossSectionExtension).IsAssignableFrom(type);
                    bool isDrawing = typeof(IDrawingExtension).IsAssignableFrom(type);
                    if (!isShapes && !isDrawing)
                    {
                        continue;
                    }
                    found = true;
                    object instance = Activator.CreateInstance(type);
                    if (isShapes && shapes == null)
                    {
                        shapes = ((ICrossSectionExtension)instance).GetCrossSectionShapes(scriptParameters);
                    }
                    if (isDrawing && drawingPrimitives == null)
                    {
                        drawingPrimitives = ((IDrawingExtension)instance).GetDrawingItems(scriptParameters);
                    }
                }
            }
            catch (Exception ex)
            {
                return filename + ": " + (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException.Message : ex.Message);
            }
            if (!found)
            {
                return filename + ": no class implements ICrossSectionExtension or IDrawingExtension";
            }
            if (drawingPrimitives == null && shapes != null)
            {
                drawingPrimitives = new List<DrawingPrimitiveBase>();
                foreach (Shape2D shape in shapes)
                {
                    for (int i = 0; i < shape.Points.Count; i++)
                    {
                        drawingPrimitives.Add(new DrawingLine(shape.Points[i], shape.Points[(i + 1) % shape.Points.Count]));
                    }
                }
            }
            if (drawingPrimitives != null && localizedTranslations != null)
            {
                foreach (DrawingText text in drawingPrimitives.OfType<DrawingText>())
                {
                    string translated;
                    if (text.Text != null && localizedTranslations.TryGetValue(text.Text, out translated))
                    {
                        text.Text = translated;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// The same run for one output file type ("Filetype_pdf"): the template is the file of
        /// that type beside the script, &lt;filename&gt;.pdf, when it exists.
        /// </summary>
        public static string ReadShapesAndDrawingPrimitives(string filename, string directory, Dictionary<string, object> parameters, bool forceRecompile, bool ignoreDefaultVisibility, string outputFileType, Dictionary<string, string> localizedTranslations, bool requiresSigning, out Output firstOutput)
        {
            List<Shape2D> shapes;
            List<DrawingPrimitiveBase> drawingPrimitives;
            string crossSectionName;
            string error = ReadShapesAndDrawingPrimitives(filename, directory, parameters, forceRecompile, ignoreDefaultVisibility, localizedTranslations, requiresSigning, out shapes, out drawingPrimitives, out crossSectionName);
            string template = Path.Combine(directory, filename + "." + outputFileType.Replace("Filetype_", ""));
            firstOutput = new Output
            {
                _crosssectioname = crossSectionName,
                _templatePath = File.Exists(template) ? template : "",
                _drawingprimitives = drawingPrimitives ?? new List<DrawingPrimitiveBase>()
            };
            return error;
        }

        private static string LoadScript(string filename, string directory, bool forceRecompile, bool requiresSigning, out Assembly script)
        {
            script = null;
            string source = new[] { ".cs", ".vb" }.Select(ext => Path.Combine(directory, filename + ext)).FirstOrDefault(File.Exists);
            string dll = Path.Combine(directory, filename + ".dll");
            try
            {
                if (requiresSigning)
                {
                    if (!File.Exists(dll))
                    {
                        return "The signed script library '" + dll + "' is missing";
                    }
                    AuthenticodeTools.VerifyFileCertificate(dll, false);
                }
                else if (source == null && !File.Exists(dll))
                {
                    return "Script '" + Path.Combine(directory, filename) + "' (.cs or .vb) not found";
                }
                else if (source != null && (forceRecompile || !File.Exists(dll) || File.GetLastWriteTimeUtc(dll) < File.GetLastWriteTimeUtc(source)))
                {
                    string compileError = clsCodedomCompiler.CompileSourceToDll(source);
                    if (compileError != "")
                    {
                        return filename + ": " + compileError;
                    }
                }
                // Loaded from its bytes, so the file stays free for the next compile; a library
                // is loaded again only when it has changed.
                DateTime written = File.GetLastWriteTimeUtc(dll);
                lock (_loadedScripts)
                {
                    KeyValuePair<DateTime, Assembly> loaded;
                    if (!_loadedScripts.TryGetValue(dll, out loaded) || loaded.Key != written)
                    {
                        loaded = new KeyValuePair<DateTime, Assembly>(written, Assembly.Load(File.ReadAllBytes(dll)));
                        _loadedScripts[dll] = loaded;
                    }
                    script = loaded.Value;
                }
            }
            catch (Exception ex)
            {
                return filename + ": " + ex.Message;
            }
            return "";
        }
    }
}
