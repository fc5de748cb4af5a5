using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace ProdLibExtensibleStorage
{
    /// <summary>
    /// Base of the ProdLib data kept on Revit elements through extensible storage. Each subclass
    /// names its schema and its text fields; the values are read into and written from Values.
    /// Save needs an open transaction on the element's document.
    /// </summary>
    public abstract class SchemaBase
    {
        protected readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        protected abstract Guid SchemaGuid { get; }

        protected abstract string SchemaName { get; }

        protected abstract string[] FieldNames { get; }

        /// <summary>
        /// The schema is created once a session; later calls find it by its GUID.
        /// </summary>
        protected Schema GetOrCreateSchema()
        {
            Schema schema = Schema.Lookup(SchemaGuid);
            if (schema == null)
            {
                SchemaBuilder builder = new SchemaBuilder(SchemaGuid);
                builder.SetReadAccessLevel(AccessLevel.Public);
                builder.SetWriteAccessLevel(AccessLevel.Public);
                builder.SetSchemaName(SchemaName);
                foreach (string field in FieldNames)
                {
                    builder.AddSimpleField(field, typeof(string));
                }
                schema = builder.Finish();
            }
            return schema;
        }

        public bool HasEntity(Element elem)
        {
            if (elem == null)
                return false;
            Schema schema = Schema.Lookup(SchemaGuid);
            return schema != null && elem.GetEntity(schema).IsValid();
        }

        /// <summary>
        /// Returns false when the element holds no entity of this schema, or one that can't be read.
        /// </summary>
        public bool Load(Element elem)
        {
            if (!HasEntity(elem))
                return false;
            try
            {
                Entity entity = elem.GetEntity(Schema.Lookup(SchemaGuid));
                Values.Clear();
                foreach (string field in FieldNames)
                {
                    Values[field] = entity.Schema.GetField(field) == null ? "" : entity.Get<string>(field);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Save(Element elem)
        {
            Schema schema = GetOrCreateSchema();
            Entity entity = new Entity(schema);
            foreach (string field in FieldNames)
            {
                entity.Set<string>(field, GetValue(field));
            }
            elem.SetEntity(entity);
        }

        protected string GetValue(string field)
        {
            return Values.TryGetValue(field, out string value) && value != null ? value : "";
        }

        /// <summary>
        /// The type of a placed element (family symbol, wall type...), or null when it has none.
        /// </summary>
        public static Element GetTypeElement(Element elem)
        {
            if (elem == null || elem.Document == null)
                return null;
            ElementId typeId = elem.GetTypeId();
            if (typeId == null || typeId == ElementId.InvalidElementId)
                return null;
            return elem.Document.GetElement(typeId);
        }
    }
}
