// Stand-in for BricsCAD's Bricscad.EditorInput (BrxMgd): the command line editor, whose prompts and jigs read scripted answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
    public enum PromptStatus { None = 5000, OK = 5100, Cancel = -5002, Error = -5001 }

    [Flags]
    public enum UserInputControls { Accept3dCoordinates = 0x80, NullResponseAccepted = 0x8 }

    public enum CursorType { RubberBand = 2 }

    public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text ?? ""; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status, null) { Value = value; }
        public double Value { get; }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
    }

    public abstract class JigPromptOptions
    {
        public string Message { get; set; } = "";
        public UserInputControls UserInputControls { get; set; }
    }

    public class JigPromptPointOptions : JigPromptOptions { }

    public class JigPromptAngleOptions : JigPromptOptions
    {
        public double DefaultValue { get; set; }
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
        public CursorType Cursor { get; set; }
    }

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { }
        protected internal abstract bool Update();
    }

    /// <summary>Each acquire reads one answer from the editor's input.</summary>
    public class JigPrompts
    {
        private readonly Editor _editor;
        internal JigPrompts(Editor editor) { _editor = editor; }
        internal PromptStatus LastStatus { get; private set; } = PromptStatus.Cancel;

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            var r = _editor.ReadPoint(options.Message);
            LastStatus = r.Status;
            return r;
        }

        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            string token = _editor.ReadToken(options.Message, false);
            // A typed number is always read as degrees with a dot as the decimal point. A typed
            // point becomes an angle only when UseBasePoint is set. The host instead reads typed
            // angles in the drawing's angle units and base direction.
            PromptDoubleResult r;
            if (token == null) r = new PromptDoubleResult(PromptStatus.Cancel, options.DefaultValue);
            else if (token == "") r = new PromptDoubleResult(PromptStatus.None, options.DefaultValue);
            else if (token.Contains(",") && options.UseBasePoint && Editor.TryParsePoint(token, out var p))
                r = new PromptDoubleResult(PromptStatus.OK, Math.Atan2(p.Y - options.BasePoint.Y, p.X - options.BasePoint.X));
            else if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double deg))
                r = new PromptDoubleResult(PromptStatus.OK, deg * Math.PI / 180.0);
            else r = new PromptDoubleResult(PromptStatus.Error, options.DefaultValue);
            LastStatus = r.Status;
            return r;
        }
    }

    public class Editor
    {
        private readonly Document _document;
        internal Editor(Document document) { _document = document; }

        /// <summary>
        /// What is typed on the command line, in order. A space or a new line ends an answer (a space
        /// only where spaces are not allowed); "..." quotes one answer. Nothing left means Cancel.
        /// </summary>
        public Queue<string> Input { get; } = new Queue<string>();

        /// <summary>Every prompt shown so far.</summary>
        public List<string> Prompts { get; } = new List<string>();

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public PromptResult GetString(PromptStringOptions options)
        {
            string token = ReadToken(options.Message, options.AllowSpaces);
            return token == null ? new PromptResult(PromptStatus.Cancel, "") : new PromptResult(PromptStatus.OK, token);
        }

        public PromptPointResult GetPoint(PromptPointOptions options) => ReadPoint(options.Message);

        /// <summary>Runs the jig on one answer: it samples it, updates the entity, and returns the answer's status.</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts(this);
            // The sampler runs once here. The host calls it again on each cursor move until the
            // user picks, types a value or cancels.
            var status = jig.Sampler(prompts);
            if (prompts.LastStatus == PromptStatus.OK && status == SamplerStatus.OK && jig is EntityJig ej)
                ej.Update();
            return new PromptResult(prompts.LastStatus, null);
        }

        internal PromptPointResult ReadPoint(string message)
        {
            string token = ReadToken(message, false);
            if (token == null) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
            if (token == "") return new PromptPointResult(PromptStatus.None, Point3d.Origin);
            return TryParsePoint(token, out var p) ? new PromptPointResult(PromptStatus.OK, p) : new PromptPointResult(PromptStatus.Error, Point3d.Origin);
        }

        internal static bool TryParsePoint(string token, out Point3d point)
        {
            point = Point3d.Origin;
            var parts = token.Split(',');
            var v = new double[3];
            if (parts.Length < 2 || parts.Length > 3) return false;
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        internal string ReadToken(string message, bool allowSpaces)
        {
            Prompts.Add(message);
            Console.Write(message);
            while (Input.Count > 0 && Input.Peek().Length == 0) Input.Dequeue();
            if (Input.Count == 0) { Console.WriteLine("*Cancel*"); return null; }
            string text = Input.Dequeue();
            var sb = new StringBuilder();
            int i = 0;
            bool quoted = false;
            for (; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"') { quoted = !quoted; continue; }
                if (!quoted && (c == '\n' || c == '\r' || (c == ' ' && !allowSpaces))) { i++; break; }
                sb.Append(c);
            }
            string rest = text.Substring(i);
            if (rest.Length > 0)
            {
                var others = Input.ToArray();
                Input.Clear();
                Input.Enqueue(rest);
                foreach (var o in others) Input.Enqueue(o);
            }
            Console.WriteLine(sb.ToString());
            return sb.ToString();
        }
    }
}
