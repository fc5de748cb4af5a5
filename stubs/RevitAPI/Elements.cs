// Stand-in for the Revit API (RevitAPI.dll, Autodesk.Revit.DB): ids, elements, parameters and the in-memory document that the add-in creates and reads back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);
        public ElementId(long id) { Value = id; }
        public ElementId(int id) { Value = id; }
        public ElementId(BuiltInCategory category) { Value = (long)category; }
        public long Value { get; }
        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public abstract class Definition
    {
        protected Definition(string name, ForgeTypeId dataType) { Name = name; _dataType = dataType ?? SpecTypeId.String.Text; }
        readonly ForgeTypeId _dataType;
        public string Name { get; }
        public ForgeTypeId GetDataType() => _dataType;
        public virtual ForgeTypeId GetGroupTypeId() => GroupTypeId.Data;
        internal StorageType StorageType
        {
            get
            {
                if (_dataType == SpecTypeId.String.Text || _dataType == SpecTypeId.String.Url) return StorageType.String;
                if (_dataType == SpecTypeId.Int.Integer || _dataType == SpecTypeId.Boolean.YesNo) return StorageType.Integer;
                if (_dataType == SpecTypeId.Reference.Material) return StorageType.ElementId;
                return StorageType.Double;
            }
        }
    }

    public class InternalDefinition : Definition
    {
        readonly ForgeTypeId _group;
        public InternalDefinition(string name, ForgeTypeId dataType, ForgeTypeId group = null, BuiltInParameter builtIn = BuiltInParameter.INVALID) : base(name, dataType)
        {
            _group = group ?? GroupTypeId.Data;
            BuiltInParameter = builtIn;
        }
        public BuiltInParameter BuiltInParameter { get; }
        public override ForgeTypeId GetGroupTypeId() => _group;
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(ExternalDefinitionCreationOptions options) : base(options.Name, options.Type)
        {
            GUID = options.GUID ?? Guid.NewGuid();
        }
        public Guid GUID { get; }
    }

    /// <summary>A value slot on an element; doubles are kept in internal units (feet).</summary>
    public class Parameter
    {
        object _value;
        internal Parameter(Element owner, Definition definition, object value = null)
        {
            Element = owner;
            Definition = definition;
            _value = value;
        }
        public Definition Definition { get; }
        public Element Element { get; }
        public StorageType StorageType => Definition.StorageType;
        public bool HasValue => _value != null;
        public bool IsReadOnly { get; internal set; }
        public string AsString() => StorageType == StorageType.String ? (string)_value : null;
        public double AsDouble() => _value is double d ? d : 0;
        public int AsInteger() => _value is int i ? i : 0;
        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double: return HasValue ? AsDouble().ToString(CultureInfo.InvariantCulture) : null;
                case StorageType.Integer: return HasValue ? AsInteger().ToString(CultureInfo.InvariantCulture) : null;
                case StorageType.ElementId: return Element?.Document?.GetElement(AsElementId())?.Name;
                default: return null;
            }
        }
        public bool Set(string value) => StorageType == StorageType.String && Store(value);
        public bool Set(double value) => StorageType == StorageType.Double && Store(value);
        public bool Set(int value) => StorageType == StorageType.Integer && Store(value);
        public bool Set(ElementId value) => StorageType == StorageType.ElementId && Store(value);
        public bool SetValueString(string text)
        {
            switch (StorageType)
            {
                case StorageType.Double:
                    return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) && Set(d);
                case StorageType.Integer:
                    return int.TryParse(text, out int i) && Set(i);
                case StorageType.String:
                    return Set(text);
                default:
                    return false;
            }
        }
        bool Store(object value)
        {
            if (IsReadOnly) return false;
            Element?.Document?.CheckModifiable();
            _value = value;
            Element?.Document?.MarkModified(Element);
            return true;
        }
        internal object RawValue { get => _value; set => _value = value; }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        readonly List<Parameter> _items;
        internal ParameterSet(IEnumerable<Parameter> items) { _items = items.ToList(); }
        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public class Element
    {
        internal readonly List<Parameter> _parameters = new List<Parameter>();
        internal readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        string _name = "";

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public virtual string Name
        {
            get => _name;
            set { Document?.CheckModifiable(); _name = value; Document?.MarkModified(this); }
        }
        public Category Category { get; internal set; }
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GetTypeId() => TypeId;
        public ParameterSet Parameters => new ParameterSet(_parameters);
        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            _parameters.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);
        public Parameter get_Parameter(Definition definition) =>
            _parameters.FirstOrDefault(p => p.Definition == definition) ?? _parameters.FirstOrDefault(p => p.Definition.Name == definition.Name && p.Definition.GetType() == definition.GetType());
        public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid()) throw new ArgumentException("The entity is not valid.");
            Document?.CheckModifiable();
            _entities[entity.Schema.GUID] = entity.Copy();
            Document?.MarkModified(this);
        }
        public Entity GetEntity(Schema schema) =>
            schema != null && _entities.TryGetValue(schema.GUID, out Entity e) ? e.Copy() : new Entity();
        public bool DeleteEntity(Schema schema)
        {
            Document?.CheckModifiable();
            return schema != null && _entities.Remove(schema.GUID);
        }

        public static ChangeType GetChangeTypeElementAddition() => ChangeType.ElementAddition;
        public static ChangeType GetChangeTypeElementDeletion() => ChangeType.ElementDeletion;
        public static ChangeType GetChangeTypeGeometry() => ChangeType.Geometry;

        /// <summary>Stand-in: adds a parameter slot to this element (what a family, a binding or Revit itself defines).</summary>
        public Parameter AddParameter(Definition definition, object value = null)
        {
            var p = new Parameter(this, definition, value);
            _parameters.Add(p);
            return p;
        }
        internal virtual void CopyTo(Element target)
        {
            target._name = _name;
            target.Category = Category;
            target.TypeId = TypeId;
            foreach (Parameter p in _parameters)
                target._parameters.Add(new Parameter(target, p.Definition, p.RawValue) { IsReadOnly = p.IsReadOnly });
            foreach (var kv in _entities)
                target._entities[kv.Key] = kv.Value.Copy();
        }
    }

    public class Category
    {
        internal Category(BuiltInCategory builtIn)
        {
            Id = new ElementId(builtIn);
            Name = CategoryNames.TryGetValue(builtIn, out string n) ? n : builtIn.ToString().Replace("OST_", "");
        }
        static readonly Dictionary<BuiltInCategory, string> CategoryNames = new Dictionary<BuiltInCategory, string>
        {
            [BuiltInCategory.OST_Walls] = "Walls", [BuiltInCategory.OST_Floors] = "Floors", [BuiltInCategory.OST_Roofs] = "Roofs",
            [BuiltInCategory.OST_Ceilings] = "Ceilings", [BuiltInCategory.OST_GenericModel] = "Generic Models",
            [BuiltInCategory.OST_StructuralColumns] = "Structural Columns", [BuiltInCategory.OST_StructuralFraming] = "Structural Framing",
        };
        public ElementId Id { get; }
        public string Name { get; }
    }

    public class Categories : IEnumerable<Category>
    {
        readonly Dictionary<BuiltInCategory, Category> _items = new Dictionary<BuiltInCategory, Category>();
        public Category get_Item(BuiltInCategory category)
        {
            if (!_items.TryGetValue(category, out Category c))
                _items[category] = c = new Category(category);
            return c;
        }
        public IEnumerator<Category> GetEnumerator() => _items.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class CategorySet : IEnumerable<Category>
    {
        readonly List<Category> _items = new List<Category>();
        public bool Insert(Category category)
        {
            if (category == null || Contains(category)) return false;
            _items.Add(category);
            return true;
        }
        public bool Contains(Category category) => category != null && _items.Any(c => c.Id == category.Id);
        public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public class ElementSet { }
}
