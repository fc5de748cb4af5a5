/*
 * Defines a hand-built typed DataSet holding one table, Singles, with a bool column and a string
 * column. The DataSet constructor creates the table and registers it. The table's overrides make
 * every row it creates or clones a SinglesRow, so the indexer, enumerator and AddSinglesRow can
 * cast to that type. Each SinglesRow keeps a reference to its table so its typed properties can
 * reach the column objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace ProdLib_Common.ClientSettings
{
    /// <summary>
    /// Typed DataSet of ClientSettings.xml beside the programs: one Singles row saying whether the
    /// data lives in a centralized folder, and where.
    /// </summary>
    public class ClientSettings : DataSet
    {
        public ClientSettings()
        {
            DataSetName = "ClientSettings";
            Namespace = "http://tempuri.org/ClientSettings.xsd";
            Singles = new SinglesDataTable();
            Tables.Add(Singles);
        }

        public SinglesDataTable Singles { get; private set; }

        public class SinglesDataTable : DataTable, IEnumerable<SinglesRow>
        {
            public SinglesDataTable()
            {
                TableName = "Singles";
                // Column order matters: AddSinglesRow fills ItemArray by position, with the flag
                // first and the path second.
                UseCentralizedDataPathColumn = Columns.Add("UseCentralizedDataPath", typeof(bool));
                CentralizedDataPathColumn = Columns.Add("CentralizedDataPath", typeof(string));
            }

            public DataColumn UseCentralizedDataPathColumn { get; private set; }

            public DataColumn CentralizedDataPathColumn { get; private set; }

            public int Count { get { return Rows.Count; } }

            /// <summary>
            /// Valid for indexes 0 to Count - 1; any other index makes Rows throw.
            /// </summary>
            public SinglesRow this[int index] { get { return (SinglesRow)Rows[index]; } }

            public SinglesRow AddSinglesRow(bool UseCentralizedDataPath, string CentralizedDataPath)
            {
                SinglesRow row = (SinglesRow)NewRow();
                row.ItemArray = new object[] { UseCentralizedDataPath, CentralizedDataPath };
                Rows.Add(row);
                return row;
            }

            public IEnumerator<SinglesRow> GetEnumerator()
            {
                foreach (DataRow row in Rows)
                {
                    yield return (SinglesRow)row;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Lets Clone and Copy produce a SinglesDataTable instead of a plain DataTable.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new SinglesDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(SinglesRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                // Every row the table builds, whether added by code or loaded, is a SinglesRow, so
                // the casts elsewhere in this file hold.
                return new SinglesRow(builder);
            }
        }

        public class SinglesRow : DataRow
        {
            private readonly SinglesDataTable _table;

            internal SinglesRow(DataRowBuilder builder) : base(builder)
            {
                _table = (SinglesDataTable)Table;
            }

            public bool UseCentralizedDataPath
            {
                // A null cell holds DBNull, and casting it throws InvalidCastException, so call
                // IsUseCentralizedDataPathNull first.
                get { return (bool)this[_table.UseCentralizedDataPathColumn]; }
                set { this[_table.UseCentralizedDataPathColumn] = value; }
            }

            public string CentralizedDataPath
            {
                // The same rule applies here: check IsCentralizedDataPathNull before reading,
                // because a DBNull cell fails the cast.
                get { return (string)this[_table.CentralizedDataPathColumn]; }
                set { this[_table.CentralizedDataPathColumn] = value; }
            }

            public bool IsUseCentralizedDataPathNull() { return IsNull(_table.UseCentralizedDataPathColumn); }

            public bool IsCentralizedDataPathNull() { return IsNull(_table.CentralizedDataPathColumn); }
        }
    }
}
