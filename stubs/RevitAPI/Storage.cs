// Stand-in for the Revit API (RevitAPI.dll, Autodesk.Revit.DB.ExtensibleStorage): schemas and entities kept on the in-memory elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>
    /// Only Public exists here, whereas Revit's AccessLevel also has Vendor and Application.
    /// </summary>
    public enum AccessLevel { Public }

    public class Field
    {
        internal Field(string name, Type valueType) { FieldName = name; ValueType = valueType; }
        public string FieldName { get; }
        public Type ValueType { get; }
    }

    public class FieldBuilder
    {
        /// <summary>
        /// This stub's FieldBuilder has no members, whereas Revit's offers setters such as
        /// SetDocumentation.
        /// </summary>
        internal FieldBuilder() { }
    }

    public class Schema
    {
        static readonly Dictionary<Guid, Schema> _registry = new Dictionary<Guid, Schema>();
        readonly List<Field> _fields;
        internal Schema(Guid guid, IEnumerable<Field> fields) { GUID = guid; _fields = fields.ToList(); }
        public Guid GUID { get; }
        public Field GetField(string fieldName) => _fields.FirstOrDefault(f => f.FieldName == fieldName);
        public static Schema Lookup(Guid guid)
        {
            lock (_registry) return _registry.TryGetValue(guid, out Schema s) ? s : null;
        }
        internal static void Register(Schema schema)
        {
            lock (_registry)
            {
                if (_registry.ContainsKey(schema.GUID))
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("A schema with this GUID already exists.");
                _registry[schema.GUID] = schema;
            }
        }
    }

    public class SchemaBuilder
    {
        readonly Guid _guid;
        readonly List<Field> _fields = new List<Field>();
        public SchemaBuilder(Guid guid) { _guid = guid; }
        /// <summary>
        /// The name is dropped here, whereas Revit keeps it as the schema's SchemaName.
        /// </summary>
        public SchemaBuilder SetSchemaName(string schemaName) => this;
        public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel) => this;
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            if (_fields.Any(f => f.FieldName == fieldName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The field already exists.");
            var f = new Field(fieldName, fieldType);
            _fields.Add(f);
            return new FieldBuilder();
        }
        public Schema Finish()
        {
            var schema = new Schema(_guid, _fields);
            Schema.Register(schema);
            return schema;
        }
    }

    public class Entity
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        public Schema Schema { get; }
        public bool IsValid() => Schema != null;
        public void Set<T>(string fieldName, T value)
        {
            Field f = CheckField(fieldName);
            if (f.ValueType != typeof(T)) throw new Autodesk.Revit.Exceptions.ArgumentException("The value type does not match the field " + fieldName + ".");
            _values[fieldName] = value;
        }
        public T Get<T>(string fieldName)
        {
            Field f = CheckField(fieldName);
            if (f.ValueType != typeof(T)) throw new Autodesk.Revit.Exceptions.ArgumentException("The value type does not match the field " + fieldName + ".");
            return _values.TryGetValue(fieldName, out object v) ? (T)v : (typeof(T) == typeof(string) ? (T)(object)"" : default(T));
        }
        Field CheckField(string fieldName)
        {
            if (Schema == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The entity is not valid.");
            return Schema.GetField(fieldName) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The schema has no field " + fieldName + ".");
        }
        internal Entity Copy()
        {
            var e = new Entity(Schema);
            foreach (var kv in _values) e._values[kv.Key] = kv.Value;
            return e;
        }
    }
}
