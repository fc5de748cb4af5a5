/*
 * Plain data holders for item properties. PropertyValueInfo describes one property with its
 * values, unit and per-CAD names, and carries a PropertyValuesRawData copy of the dataset row's
 * columns rather than the row itself. PropertyValuesRawData's row constructor reads each column
 * only after its Is...Null check, turning missing values into defaults. PropertyValues maps GUIDs
 * to name/value pairs, PropertyValueWithFinalValue pairs a live row with its resolved value, and
 * SubItemValues holds a sub-item's fields, all as text.
 */
using ProdLib_Common;
using System.Collections.Generic;

namespace ElreRia
{
    /// <summary>
    /// One property of an item as the catalogue shows it and hands it to the CAD program. It
    /// crosses the IPC pipe as JSON, so it holds plain values only.
    /// </summary>
    public class PropertyValueInfo
    {
        /// <summary>
        /// A fresh instance has no null text for code that reads its strings; the ints start at 0
        /// and the bools at false.
        /// </summary>
        public PropertyValueInfo()
        {
            PropertyGUID = "";
            PropertyName = "";
            PropertyTypeGUID = "";
            PropertyTypeName = "";
            FinalValue = "";
            OriginalValue = "";
            OverriddenValue = "";
            UnitGUID = "";
            UnitName = "";
            // UnitFactor is the one number that does not start at its type default: it starts at 1
            // instead of 0.
            UnitFactor = 1;
            ValueListGUID = "";
            ValueTypeGUID = "";
            AutoCADPropertyName = "";
            RevitPropertyName = "";
            SketchUpPropertyName = "";
            TeklaPropertyName = "";
        }

        public string PropertyGUID { get; set; }
        public string PropertyName { get; set; }
        public string PropertyTypeGUID { get; set; }
        public string PropertyTypeName { get; set; }
        public int PropertyTypeIndex { get; set; }
        public int PropertyIndex { get; set; }
        public string FinalValue { get; set; }
        public string OriginalValue { get; set; }
        public string OverriddenValue { get; set; }
        public bool IsValueOverridden { get; set; }
        /// <summary>
        /// MaterialInsertsLogger leaves properties with this flag set out of its log line.
        /// </summary>
        public bool HideProperty { get; set; }
        public bool BelongsToTableView { get; set; }
        public ConstsAndEnums.CADSoftware CADPlatforms { get; set; }
        public string UnitGUID { get; set; }
        public string UnitName { get; set; }
        public double UnitFactor { get; set; }
        public string ValueListGUID { get; set; }
        public string ValueTypeGUID { get; set; }
        public string AutoCADPropertyName { get; set; }
        public string RevitPropertyName { get; set; }
        public string SketchUpPropertyName { get; set; }
        public string TeklaPropertyName { get; set; }
        /// <summary>
        /// Holds a plain copy of the dataset row instead of the row, keeping the object to plain
        /// values for the JSON pipe.
        /// </summary>
        public PropertyValuesRawData PropertyValueRow { get; set; }
    }

    /// <summary>
    /// A plain copy of the columns of a SupplierDataset.PropertyValuesRow that are read from it; a
    /// null column gives the type's default ("" for text).
    /// </summary>
    public class PropertyValuesRawData
    {
        /// <summary>
        /// Leaves every string null and every number and flag at its default, unlike the row
        /// constructor, which gives "" for missing text.
        /// </summary>
        public PropertyValuesRawData()
        {
        }

        /// <summary>
        /// Each column is tested with its Is...Null method before it is read, because a typed
        /// DataSet row's accessor throws on a DBNull column. Text falls back to "", UIEditingMode
        /// to 0 and the flags to false.
        /// </summary>
        public PropertyValuesRawData(SupplierDataset.PropertyValuesRow row)
        {
            GUID = row.IsGUIDNull() ? "" : row.GUID;
            ValueListGUID = row.IsValueListGUIDNull() ? "" : row.ValueListGUID;
            Languages = row.IsLanguagesNull() ? "" : row.Languages;
            UIEditingMode = row.IsUIEditingModeNull() ? 0 : row.UIEditingMode;
            // A flag is true only when the column is present and true; both a null column and
            // false give false.
            IsProjectProperty = !row.IsIsProjectPropertyNull() && row.IsProjectProperty;
            IsAttachmentFilter = !row.IsIsAttachmentFilterNull() && row.IsAttachmentFilter;
            AttachmentFilenamePattern = row.IsAttachmentFilenamePatternNull() ? "" : row.AttachmentFilenamePattern;
            MinValue = row.IsMinValueNull() ? "" : row.MinValue;
            MaxValue = row.IsMaxValueNull() ? "" : row.MaxValue;
            ToolTip = row.IsToolTipNull() ? "" : row.ToolTip;
            DependingOnPropertyValueGUID = row.IsDependingOnPropertyValueGUIDNull() ? "" : row.DependingOnPropertyValueGUID;
            DoNotSetCADParameter = !row.IsDoNotSetCADParameterNull() && row.DoNotSetCADParameter;
            PropertyNameVerticalAlignment = row.IsPropertyNameVerticalAlignmentNull() ? "" : row.PropertyNameVerticalAlignment;
        }

        public string GUID { get; set; }
        public string ValueListGUID { get; set; }
        public string Languages { get; set; }
        public int UIEditingMode { get; set; }
        public bool IsProjectProperty { get; set; }
        public bool IsAttachmentFilter { get; set; }
        public string AttachmentFilenamePattern { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string ToolTip { get; set; }
        public string DependingOnPropertyValueGUID { get; set; }
        public bool DoNotSetCADParameter { get; set; }
        public string PropertyNameVerticalAlignment { get; set; }
    }

    /// <summary>
    /// The values the user edited: item or node GUID -> property name -> value.
    /// </summary>
    public class PropertyValues : Dictionary<string, Dictionary<string, string>>
    {
    }

    /// <summary>
    /// Pairs a live dataset row with the value resolved for it, whereas PropertyValueInfo carries a
    /// plain copy of the row.
    /// </summary>
    public class PropertyValueWithFinalValue
    {
        public SupplierDataset.PropertyValuesRow PropertyValueRow { get; set; }

        public string FinalValue { get; set; }
    }

    public class SubItemValues
    {
        /// <summary>
        /// Leaves every field null.
        /// </summary>
        public SubItemValues()
        {
        }

        /// <summary>
        /// Every field is kept as text, Index and Quantity included. The arguments come in the
        /// order name, index, quantity, material GUID, unit name.
        /// </summary>
        public SubItemValues(string name, string index, string quantity, string materialguid, string unitname)
        {
            this.Name = name;
            this.Index = index;
            this.Quantity = quantity;
            this.MaterialGUID = materialguid;
            this.UnitName = unitname;
        }

        public string Name { get; set; }
        public string Index { get; set; }
        public string Quantity { get; set; }
        public string MaterialGUID { get; set; }
        public string UnitName { get; set; }
    }
}
