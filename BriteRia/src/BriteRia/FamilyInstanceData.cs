using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace BriteRia
{
    /// <summary>
    /// Typed DataSet of the XML that a placed family instance keeps in its "ProdLibData" parameter:
    /// the item and UI tab it is edited in (Singles), the user's property values (CustomPropertyValues)
    /// and, per level index, which doors open (LevelOpenings).
    /// </summary>
    public class FamilyInstanceData : DataSet
    {
        public FamilyInstanceData()
        {
            // DataSetName is the root element name when the set is written as XML, so renaming it
            // changes the stored format.
            DataSetName = "FamilyInstanceData";
            Singles = new SinglesDataTable();
            CustomPropertyValues = new CustomPropertyValuesDataTable();
            LevelOpenings = new LevelOpeningsDataTable();
            // Each table's TableName is its element name in the XML, so the three names must stay
            // as they are for stored data to read back.
            Tables.Add(Singles);
            Tables.Add(CustomPropertyValues);
            Tables.Add(LevelOpenings);
        }

        public SinglesDataTable Singles { get; }

        public CustomPropertyValuesDataTable CustomPropertyValues { get; }

        public LevelOpeningsDataTable LevelOpenings { get; }

        /// <summary>
        /// Base for tables whose rows are all TRow. The casts in the indexer and enumerator hold
        /// only because each subclass's NewRowFromBuilder builds a TRow.
        /// </summary>
        public abstract class TypedTable<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
        {
            protected TypedTable(string name)
            {
                TableName = name;
            }

            public int Count => Rows.Count;

            public TRow this[int index] => (TRow)Rows[index];

            protected void AddColumn(string name, Type type, object defaultValue = null)
            {
                DataColumn column = Columns.Add(name, type);
                // With no default, the column's default stays DBNull. This is how new
                // CustomPropertyValues rows start with a null Value.
                if (defaultValue != null)
                    column.DefaultValue = defaultValue;
            }

            /// <summary>
            /// DataTable uses this type for new rows; it must match what NewRowFromBuilder returns.
            /// </summary>
            protected override Type GetRowType() => typeof(TRow);

            public IEnumerator<TRow> GetEnumerator()
            {
                foreach (DataRow row in Rows)
                    yield return (TRow)row;
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public class SinglesDataTable : TypedTable<SinglesRow>
        {
            public SinglesDataTable() : base("Singles")
            {
                AddColumn("ItemGUID", typeof(string), "");
                AddColumn("EditIn", typeof(string), "");
            }

            /// <summary>
            /// Clone and Copy create the table through this, so the copy keeps its typed class.
            /// </summary>
            protected override DataTable CreateInstance() => new SinglesDataTable();

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new SinglesRow(builder);
        }

        public class SinglesRow : DataRow
        {
            internal SinglesRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// DBNull is not a string, so a null cell reads as "" rather than throwing.
            /// </summary>
            public string ItemGUID => this["ItemGUID"] as string ?? "";

            public string EditIn => this["EditIn"] as string ?? "";
        }

        public class CustomPropertyValuesDataTable : TypedTable<CustomPropertyValuesRow>
        {
            public CustomPropertyValuesDataTable() : base("CustomPropertyValues")
            {
                AddColumn("PropertyName", typeof(string), "");
                AddColumn("Value", typeof(string));
            }

            protected override DataTable CreateInstance() => new CustomPropertyValuesDataTable();

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new CustomPropertyValuesRow(builder);
        }

        public class CustomPropertyValuesRow : DataRow
        {
            internal CustomPropertyValuesRow(DataRowBuilder builder) : base(builder) { }

            public string PropertyName => this["PropertyName"] as string ?? "";

            /// <summary>
            /// Throws StrongTypingException when null: check IsValueNull first.
            /// </summary>
            public string Value => IsValueNull() ? throw new StrongTypingException("The value for column 'Value' in table 'CustomPropertyValues' is DBNull.", null) : (string)this["Value"];

            public bool IsValueNull() => IsNull("Value");
        }

        public class LevelOpeningsDataTable : TypedTable<LevelOpeningsRow>
        {
            public LevelOpeningsDataTable() : base("LevelOpenings")
            {
                AddColumn("Index", typeof(int), 0);
                AddColumn("Front", typeof(bool), false);
                AddColumn("Rear", typeof(bool), false);
            }

            protected override DataTable CreateInstance() => new LevelOpeningsDataTable();

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new LevelOpeningsRow(builder);
        }

        public class LevelOpeningsRow : DataRow
        {
            internal LevelOpeningsRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// These casts are unguarded. The columns have defaults, so new rows hold values, but a
            /// cell explicitly set to DBNull throws InvalidCastException here.
            /// </summary>
            public int Index => (int)this["Index"];

            public bool Front => (bool)this["Front"];

            public bool Rear => (bool)this["Rear"];
        }
    }
}
