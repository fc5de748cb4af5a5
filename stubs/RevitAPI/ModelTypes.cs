// Stand-in for the Revit API (RevitAPI.dll, Autodesk.Revit.DB): element classes (families, types, host objects, materials, fill patterns, levels, views) and value types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId Data { get; } = new ForgeTypeId("group:data");
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("spec:length");
        public static ForgeTypeId Area { get; } = new ForgeTypeId("spec:area");
        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("spec:string.text");
            public static ForgeTypeId Url { get; } = new ForgeTypeId("spec:string.url");
        }
        public static class Int
        {
            public static ForgeTypeId Integer { get; } = new ForgeTypeId("spec:int.integer");
        }
        public static class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new ForgeTypeId("spec:bool.yesno");
        }
        public static class Reference
        {
            public static ForgeTypeId Material { get; } = new ForgeTypeId("spec:reference.material");
        }
    }

    public static class LabelUtils
    {
        /// <summary>
        /// Gives the part of the id after its last colon, not the localized label Revit gives.
        /// </summary>
        public static string GetLabelForGroup(ForgeTypeId groupTypeId) => groupTypeId?.TypeId.Split(':').Last() ?? "";
    }

    /// <summary>The stand-in's own numbering; only equality matters to the add-in.</summary>
    public enum BuiltInCategory : long
    {
        INVALID = -1,
        OST_Walls = -2000100, OST_Floors, OST_Roofs, OST_Ceilings, OST_GenericModel, OST_StructuralColumns,
        OST_StructuralFraming, OST_Coupler, OST_Rebar, OST_Doors, OST_Windows, OST_Levels, OST_Materials, OST_Views,
    }

    public enum BuiltInParameter : long
    {
        INVALID = -1,
        ALL_MODEL_MODEL = -1000100, ALL_MODEL_MANUFACTURER, ALL_MODEL_URL, DOOR_FIRE_RATING,
    }

    public enum FamilyPlacementType { OneLevelBased, OneLevelBasedHosted, TwoLevelsBased, WorkPlaneBased, ViewBased, CurveBased, CurveBasedDetail, CurveDrivenStructural, Adaptive, Invalid }
    public enum WallKind { Unknown = -1, Basic, Curtain, Stacked }
    public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }
    public enum FillPatternTarget { Drafting, Model }
    public enum FillPatternHostOrientation { ToView }

    public class XYZ
    {
        public XYZ() : this(0, 0, 0) { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero { get; } = new XYZ();
        public double DistanceTo(XYZ source) => Math.Sqrt((X - source.X) * (X - source.X) + (Y - source.Y) * (Y - source.Y) + (Z - source.Z) * (Z - source.Z));
    }

    public class UV
    {
        public UV() : this(0, 0) { }
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        readonly XYZ _start, _end;
        Line(XYZ start, XYZ end) { _start = start; _end = end; }
        /// <summary>
        /// No check on the endpoints in this stub; Revit throws when they lie closer together than
        /// the short curve tolerance.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);
        /// <summary>
        /// Any index but 0 gives the end point here; Revit throws for an index other than 0 or 1.
        /// </summary>
        public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;
    }

    public class Transform
    {
        public static Transform Identity { get; } = new Transform();
    }

    public class Reference
    {
        /// <summary>Stand-in: a pick on an element at a point.</summary>
        public Reference(ElementId elementId, XYZ globalPoint) { ElementId = elementId; GlobalPoint = globalPoint; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
    }

    public class ElementType : Element
    {
        public virtual string FamilyName { get; internal set; } = "";
        /// <summary>Copies this type, with its parameters and layers, under a new name.</summary>
        public virtual ElementType Duplicate(string name)
        {
            Document.CheckModifiable();
            if (new FilteredElementCollector(Document).OfClass(GetType()).Any(e => e.Name == name && ((ElementType)e).FamilyName == FamilyName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + name + "\" is already in use.");
            var copy = (ElementType)Activator.CreateInstance(GetType(), true);
            CopyTo(copy);
            copy.FamilyName = FamilyName;
            Document.AddElement(copy);
            copy.Name = name;
            return copy;
        }
    }

    public class HostObjAttributes : ElementType
    {
        CompoundStructure _structure;
        public CompoundStructure GetCompoundStructure() => _structure?.Copy();
        public void SetCompoundStructure(CompoundStructure structure)
        {
            Document?.CheckModifiable();
            _structure = structure?.Copy();
            Document?.MarkModified(this);
        }
        internal override void CopyTo(Element target)
        {
            base.CopyTo(target);
            ((HostObjAttributes)target)._structure = _structure?.Copy();
        }
    }

    public class WallType : HostObjAttributes
    {
        /// <summary>Stand-in: a wall type as a project template holds it.</summary>
        public WallType(string familyName, WallKind kind) { FamilyName = familyName; Kind = kind; Category = new Category(BuiltInCategory.OST_Walls); }
        internal WallType() { }
        public WallKind Kind { get; internal set; }
        internal override void CopyTo(Element target) { base.CopyTo(target); ((WallType)target).Kind = Kind; }
    }

    public class FloorType : HostObjAttributes
    {
        public FloorType(string familyName) { FamilyName = familyName; Category = new Category(BuiltInCategory.OST_Floors); }
        internal FloorType() { }
    }

    public class RoofType : HostObjAttributes
    {
        public RoofType(string familyName) { FamilyName = familyName; Category = new Category(BuiltInCategory.OST_Roofs); }
        internal RoofType() { }
    }

    public class CeilingType : HostObjAttributes
    {
        internal CeilingType() { }
    }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer() { MaterialId = ElementId.InvalidElementId; }
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId) { Width = width; Function = function; MaterialId = materialId; }
        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
    }

    public class CompoundStructure
    {
        List<CompoundStructureLayer> _layers = new List<CompoundStructureLayer>();
        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers) => new CompoundStructure { _layers = layers.ToList() };
        public IList<CompoundStructureLayer> GetLayers() => _layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId)).ToList();
        public void SetLayers(IList<CompoundStructureLayer> layers)
        {
            if (layers.Any(l => l.Function == MaterialFunctionAssignment.Membrane ? l.Width != 0 : l.Width <= 0))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A membrane layer must have zero width and every other layer a positive width.");
            _layers = layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId)).ToList();
        }
        internal CompoundStructure Copy() => new CompoundStructure { _layers = GetLayers().ToList() };
    }

    public class HostObject : Element { }

    public class Wall : HostObject
    {
        public WallType WallType
        {
            get => Document?.GetElement(TypeId) as WallType;
            set { Document?.CheckModifiable(); TypeId = value.Id; Document?.MarkModified(this); }
        }
        /// <summary>
        /// Always null in this stub, unlike Revit, which gives the grid of a curtain wall and null
        /// only for other walls.
        /// </summary>
        public CurtainGrid CurtainGrid => null;
        public override string Name { get => WallType?.Name ?? base.Name; set => base.Name = value; }
    }

    public class CurtainGrid { }

    public class Floor : HostObject
    {
        public FloorType FloorType
        {
            get => Document?.GetElement(TypeId) as FloorType;
            set { Document?.CheckModifiable(); TypeId = value.Id; Document?.MarkModified(this); }
        }
    }

    public class Ceiling : HostObject { }

    public class RoofBase : HostObject
    {
        public RoofType RoofType
        {
            get => Document?.GetElement(TypeId) as RoofType;
            set { Document?.CheckModifiable(); TypeId = value.Id; Document?.MarkModified(this); }
        }
    }

    public class Level : Element
    {
        /// <summary>Stand-in: a level at an elevation in feet.</summary>
        public Level(string name, double elevation) { base.Name = name; Elevation = elevation; Category = null; }
        public double Elevation { get; set; }
    }

    public class Material : Element
    {
        /// <summary>Stand-in: a material as a project template holds it.</summary>
        public Material(string name) { base.Name = name; }
        internal Material() { }
        public Color Color { get; set; } = new Color(127, 127, 127);
        public ElementId SurfaceForegroundPatternId { get; set; } = ElementId.InvalidElementId;
        public ElementId CutForegroundPatternId { get; set; } = ElementId.InvalidElementId;
        /// <summary>
        /// No check that the name is free, unlike Revit, which throws when another material already
        /// has it.
        /// </summary>
        public Material Duplicate(string name)
        {
            Document.CheckModifiable();
            var copy = new Material();
            CopyTo(copy);
            copy.Color = Color;
            copy.SurfaceForegroundPatternId = SurfaceForegroundPatternId;
            copy.CutForegroundPatternId = CutForegroundPatternId;
            Document.AddElement(copy);
            copy.Name = name;
            return copy;
        }
    }

    public class FillGrid
    {
        List<double> _segments = new List<double>();
        public double Angle { get; set; }
        public double Offset { get; set; }
        public double Shift { get; set; }
        public UV Origin { get; set; } = new UV();
        public void SetSegments(IList<double> segments) { _segments = segments.ToList(); }
    }

    public class FillPattern
    {
        List<FillGrid> _grids = new List<FillGrid>();
        /// <summary>
        /// The target and host orientation are ignored in this stub; Revit keeps both on the
        /// pattern as Target and HostOrientation.
        /// </summary>
        public FillPattern(string name, FillPatternTarget target, FillPatternHostOrientation hostOrientation) { Name = name; }
        public string Name { get; set; }
        public bool IsSolidFill => _grids.Count == 0;
        public void SetFillGrids(IList<FillGrid> fillGrids) { _grids = fillGrids.ToList(); }
    }

    public class FillPatternElement : Element
    {
        FillPattern _pattern;
        FillPatternElement(FillPattern pattern) { _pattern = pattern; base.Name = pattern.Name; }
        public FillPattern GetFillPattern() => _pattern;
        public static FillPatternElement Create(Document document, FillPattern fillPattern) => document.AddElement(new FillPatternElement(fillPattern));
        /// <summary>Stand-in: the solid fill that every project template holds.</summary>
        public static FillPatternElement CreateSolidFill(Document document) => document.AddElement(new FillPatternElement(new FillPattern("<Solid fill>", FillPatternTarget.Drafting, FillPatternHostOrientation.ToView)));
    }

    public class View : Element { }

    public class ViewPlan : View
    {
        public ViewPlan(string name) { base.Name = name; }
    }

    public class ViewSheet : View { }

    public class ViewDrafting : View { }

    public class ViewSchedule : View
    {
        public ViewSchedule(string name) { base.Name = name; Definition = new ScheduleDefinition(); }
        public ScheduleDefinition Definition { get; private set; }
        internal override void CopyTo(Element target)
        {
            base.CopyTo(target);
            ((ViewSchedule)target).Definition = Definition.Copy();
        }
        internal ViewSchedule() { }
    }

    public class ScheduleFieldId : IEquatable<ScheduleFieldId>
    {
        internal ScheduleFieldId(int index) { IntegerValue = index; }
        public int IntegerValue { get; }
        public bool Equals(ScheduleFieldId other) => other != null && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ScheduleFieldId);
        public override int GetHashCode() => IntegerValue;
    }

    public class ScheduleField
    {
        internal ScheduleField(ScheduleFieldId id, ElementId parameterId) { FieldId = id; ParameterId = parameterId; }
        public ScheduleFieldId FieldId { get; }
        public ElementId ParameterId { get; }
    }

    public class ScheduleDefinition
    {
        readonly List<ScheduleField> _fields = new List<ScheduleField>();
        /// <summary>Stand-in: a field that shows the given parameter element.</summary>
        public ScheduleField AddField(ElementId parameterId)
        {
            var f = new ScheduleField(new ScheduleFieldId(_fields.Count), parameterId);
            _fields.Add(f);
            return f;
        }
        public IList<ScheduleFieldId> GetFieldOrder() => _fields.Select(f => f.FieldId).ToList();
        public ScheduleField GetField(ScheduleFieldId fieldId) => _fields.FirstOrDefault(f => f.FieldId.Equals(fieldId));
        internal ScheduleDefinition Copy()
        {
            var c = new ScheduleDefinition();
            foreach (ScheduleField f in _fields) c.AddField(f.ParameterId);
            return c;
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : Element { }
}
