using System;
using System.Collections.Generic;
using ElreRia;
using ProdLib_Common;

namespace ProdLibExtensibleStorage
{
    /// <summary>
    /// The values of the insert request that an element was made from, kept so that the element
    /// can be edited later with the same values.
    /// </summary>
    public class SchemaInsertArgs
    {
        public Dictionary<string, string> PropertyValues { get; set; } = new Dictionary<string, string>();

        public string AttachementName { get; set; }

        public string Lang { get; set; }
    }

    /// <summary>
    /// The supplier item an element or type was inserted from: supplier, item, whether it may be
    /// edited, and the insert arguments.
    /// </summary>
    public class SchemaDbObject : SchemaBase
    {
        public const string TypeItems = "Items";

        static readonly Guid _guid = new Guid("4a67234c-3335-472e-b32d-cc82871699be");
        static readonly string[] _fields = { "Type", "SupplierGuid", "ItemGuid", "IsItemEditable", "InsertArgs" };

        protected override Guid SchemaGuid => _guid;

        protected override string SchemaName => "ProdLibDbObject";

        protected override string[] FieldNames => _fields;

        public string Type
        {
            get => GetValue("Type");
            set => Values["Type"] = value;
        }

        public string SupplierGuid
        {
            get => GetValue("SupplierGuid");
            set => Values["SupplierGuid"] = value;
        }

        public string ItemGuid
        {
            get => GetValue("ItemGuid");
            set => Values["ItemGuid"] = value;
        }

        public bool IsItemEditable
        {
            get => GetValue("IsItemEditable") == bool.TrueString;
            set => Values["IsItemEditable"] = value.ToString();
        }

        /// <summary>
        /// Kept as JSON in the entity; null when the element was stored without them.
        /// </summary>
        public SchemaInsertArgs InsertArgs
        {
            get
            {
                string json = GetValue("InsertArgs");
                return json == "" ? null : JsonHelpers.Deserialize<SchemaInsertArgs>(json);
            }
            set => Values["InsertArgs"] = value == null ? "" : JsonHelpers.Serialize(value);
        }

        /// <summary>
        /// The schema of an item inserted from a supplier library. The property values are stored by
        /// property name with their final values.
        /// </summary>
        public static SchemaDbObject CreateSupplierItemSchema(InsertRequestEventArgs e)
        {
            SchemaInsertArgs args = new SchemaInsertArgs
            {
                AttachementName = e.AttachementName,
                Lang = e.Lang
            };
            if (e.PropertyValueInfos != null)
            {
                foreach (PropertyValueInfo pvi in e.PropertyValueInfos.Values)
                {
                    args.PropertyValues[pvi.PropertyName] = pvi.FinalValue;
                }
            }
            return new SchemaDbObject
            {
                Type = TypeItems,
                SupplierGuid = e.SupplierGUID,
                ItemGuid = e.ItemGUID,
                IsItemEditable = e.UpdateModeEnabled,
                InsertArgs = args
            };
        }
    }
}
