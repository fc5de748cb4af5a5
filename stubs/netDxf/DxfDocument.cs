// Stand-in for the netDxf library (DXF reading and writing): only the members SolriTia.CADTools calls; ASCII DXF R12 of lines, arcs, circles, polylines and text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    public struct Vector2
    {
        public double X;
        public double Y;

        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// A drawing: its entities in file order. Load reads the ENTITIES section of an ASCII DXF
    /// (other sections and entity kinds are skipped); Save writes an R12 file that CAD programs
    /// open without tables.
    /// </summary>
    public class DxfDocument
    {
        public List<EntityObject> Entities { get; } = new List<EntityObject>();

        public void AddEntity(EntityObject entity)
        {
            Entities.Add(entity);
        }

        /// <summary>
        /// Returns null when the file is missing or not an ASCII DXF.
        /// </summary>
        public static DxfDocument Load(string file)
        {
            // This stub also reads files older than AutoCAD 2000, such as the R12 file Save
            // writes, whereas netDxf's Load gives null for those versions.
            try
            {
                string[] lines = File.ReadAllLines(file);
                List<KeyValuePair<int, string>> pairs = new List<KeyValuePair<int, string>>();
                for (int i = 0; i + 1 < lines.Length; i += 2)
                {
                    // A binary DXF fails here at int.Parse, so this stub returns null for it,
                    // whereas netDxf reads binary DXF files as well as ASCII ones.
                    pairs.Add(new KeyValuePair<int, string>(int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture), lines[i + 1].Trim()));
                }
                DxfDocument doc = new DxfDocument();
                bool inEntities = false;
                Polyline polyline = null;
                for (int i = 0; i < pairs.Count; i++)
                {
                    if (pairs[i].Key != 0)
                    {
                        continue;
                    }
                    string kind = pairs[i].Value;
                    int end = i + 1;
                    while (end < pairs.Count && pairs[end].Key != 0)
                    {
                        end++;
                    }
                    Dictionary<int, List<string>> codes = new Dictionary<int, List<string>>();
                    for (int j = i + 1; j < end; j++)
                    {
                        if (!codes.ContainsKey(pairs[j].Key))
                        {
                            codes[pairs[j].Key] = new List<string>();
                        }
                        codes[pairs[j].Key].Add(pairs[j].Value);
                    }
                    if (kind == "SECTION")
                    {
                        inEntities = Text(codes, 2) == "ENTITIES";
                    }
                    else if (kind == "ENDSEC")
                    {
                        inEntities = false;
                    }
                    else if (inEntities)
                    {
                        EntityObject entity = null;
                        switch (kind)
                        {
                            case "LINE":
                                entity = new Line(new Vector2(Number(codes, 10), Number(codes, 20)), new Vector2(Number(codes, 11), Number(codes, 21)));
                                break;
                            case "CIRCLE":
                                entity = new Circle(new Vector2(Number(codes, 10), Number(codes, 20)), Number(codes, 40));
                                break;
                            case "ARC":
                                entity = new Arc(new Vector2(Number(codes, 10), Number(codes, 20)), Number(codes, 40), Number(codes, 50), Number(codes, 51));
                                break;
                            case "TEXT":
                                Text text = new Text(Text(codes, 1), new Vector2(Number(codes, 10), Number(codes, 20)), Number(codes, 40));
                                text.Rotation = Number(codes, 50);
                                text.HorizontalAlignment = (int)Number(codes, 72);
                                text.VerticalAlignment = (int)Number(codes, 73);
                                if (codes.ContainsKey(11) && (text.HorizontalAlignment != 0 || text.VerticalAlignment != 0))
                                {
                                    text.Position = new Vector2(Number(codes, 11), Number(codes, 21));
                                }
                                entity = text;
                                break;
                            case "LWPOLYLINE":
                                Polyline lw = new Polyline { IsClosed = ((int)Number(codes, 70) & 1) == 1 };
                                // Each vertex starts with its 10; a 42 that follows it is its bulge.
                                for (int j = i + 1; j < end; j++)
                                {
                                    if (pairs[j].Key == 10)
                                    {
                                        lw.Vertexes.Add(new PolylineVertex(new Vector2(Parse(pairs[j].Value), 0)));
                                    }
                                    else if (pairs[j].Key == 20 && lw.Vertexes.Count > 0)
                                    {
                                        lw.Vertexes[lw.Vertexes.Count - 1].Position = new Vector2(lw.Vertexes[lw.Vertexes.Count - 1].Position.X, Parse(pairs[j].Value));
                                    }
                                    else if (pairs[j].Key == 42 && lw.Vertexes.Count > 0)
                                    {
                                        lw.Vertexes[lw.Vertexes.Count - 1].Bulge = Parse(pairs[j].Value);
                                    }
                                }
                                entity = lw;
                                break;
                            case "POLYLINE":
                                polyline = new Polyline { IsClosed = ((int)Number(codes, 70) & 1) == 1, Layer = new Layer(Text(codes, 8) ?? "0") };
                                break;
                            case "VERTEX":
                                if (polyline != null)
                                {
                                    polyline.Vertexes.Add(new PolylineVertex(new Vector2(Number(codes, 10), Number(codes, 20))) { Bulge = Number(codes, 42) });
                                }
                                break;
                            case "SEQEND":
                                if (polyline != null)
                                {
                                    doc.Entities.Add(polyline);
                                    polyline = null;
                                }
                                break;
                        }
                        if (entity != null)
                        {
                            entity.Layer = new Layer(Text(codes, 8) ?? "0");
                            entity.Color = (short)Number(codes, 62, 256);
                            doc.Entities.Add(entity);
                        }
                    }
                    i = end - 1;
                }
                return doc;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Save(string file)
        {
            using (StreamWriter w = new StreamWriter(file))
            {
                Action<int, object> pair = (code, value) =>
                {
                    w.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
                    w.WriteLine(value is double ? ((double)value).ToString("0.0#########", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture));
                };
                pair(0, "SECTION");
                pair(2, "HEADER");
                pair(9, "$ACADVER");
                // The header carries only the version, AC1009 (R12), and no TABLES, BLOCKS or
                // OBJECTS sections follow. netDxf instead writes AutoCAD 2000 or a later version,
                // with those sections, and does not write R12.
                pair(1, "AC1009");
                pair(0, "ENDSEC");
                pair(0, "SECTION");
                pair(2, "ENTITIES");
                foreach (EntityObject entity in Entities)
                {
                    Action<string> start = kind =>
                    {
                        pair(0, kind);
                        pair(8, entity.Layer == null ? "0" : entity.Layer.Name);
                        if (entity.Color != 256)
                        {
                            pair(62, (int)entity.Color);
                        }
                    };
                    if (entity is Line line)
                    {
                        start("LINE");
                        pair(10, line.StartPoint.X); pair(20, line.StartPoint.Y); pair(30, 0.0);
                        pair(11, line.EndPoint.X); pair(21, line.EndPoint.Y); pair(31, 0.0);
                    }
                    else if (entity is Arc arc)
                    {
                        start("ARC");
                        pair(10, arc.Center.X); pair(20, arc.Center.Y); pair(30, 0.0);
                        pair(40, arc.Radius); pair(50, arc.StartAngle); pair(51, arc.EndAngle);
                    }
                    else if (entity is Circle circle)
                    {
                        start("CIRCLE");
                        pair(10, circle.Center.X); pair(20, circle.Center.Y); pair(30, 0.0);
                        pair(40, circle.Radius);
                    }
                    else if (entity is Text text)
                    {
                        start("TEXT");
                        pair(10, text.Position.X); pair(20, text.Position.Y); pair(30, 0.0);
                        pair(40, text.Height); pair(1, text.Value); pair(50, text.Rotation);
                        if (text.HorizontalAlignment != 0 || text.VerticalAlignment != 0)
                        {
                            pair(72, text.HorizontalAlignment);
                            pair(11, text.Position.X); pair(21, text.Position.Y); pair(31, 0.0);
                            pair(73, text.VerticalAlignment);
                        }
                    }
                    else if (entity is Polyline polyline)
                    {
                        start("POLYLINE");
                        pair(66, 1);
                        pair(10, 0.0); pair(20, 0.0); pair(30, 0.0);
                        pair(70, polyline.IsClosed ? 1 : 0);
                        foreach (PolylineVertex vertex in polyline.Vertexes)
                        {
                            pair(0, "VERTEX");
                            pair(8, polyline.Layer == null ? "0" : polyline.Layer.Name);
                            pair(10, vertex.Position.X); pair(20, vertex.Position.Y); pair(30, 0.0);
                            if (vertex.Bulge != 0)
                            {
                                pair(42, vertex.Bulge);
                            }
                        }
                        pair(0, "SEQEND");
                    }
                }
                pair(0, "ENDSEC");
                pair(0, "EOF");
            }
        }

        private static double Parse(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        private static double Number(Dictionary<int, List<string>> codes, int code, double defaultValue = 0)
        {
            return codes.ContainsKey(code) ? Parse(codes[code][0]) : defaultValue;
        }

        private static string Text(Dictionary<int, List<string>> codes, int code)
        {
            return codes.ContainsKey(code) ? codes[code][0] : null;
        }
    }
}
