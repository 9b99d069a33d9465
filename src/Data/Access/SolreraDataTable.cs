using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// One column of a table, in the table's order, and whether it belongs to the table's key.
    /// </summary>
    public class TableStructure
    {
        public string FieldName { get; set; }

        public bool IsKey { get; set; }
    }

    /// <summary>
    /// Rows of one table to write back: Save() updates each of UpdateDataRows, matched on the key columns of FieldStructure.
    /// </summary>
    public class SolreraDataTable
    {
        private readonly IDatabase database;
        private readonly string tableName;

        public SolreraDataTable(IDatabase database, string tableName)
        {
            this.database = database;
            this.tableName = tableName;
            FieldStructure = new List<TableStructure>();
            UpdateDataRows = new List<Dictionary<string, object>>();
        }

        public List<TableStructure> FieldStructure { get; set; }

        public List<Dictionary<string, object>> UpdateDataRows { get; set; }

        public void Save()
        {
            List<TableStructure> keys = FieldStructure.Where(f => f.IsKey).ToList();
            if (keys.Count == 0)
                throw new InvalidOperationException("Table " + tableName + " has no key to match its rows on.");

            foreach (Dictionary<string, object> row in UpdateDataRows)
            {
                List<SolreraDataField> fields = FieldStructure
                    .Where(f => !f.IsKey && row.ContainsKey(f.FieldName))
                    .Select(f => new SolreraDataField { FieldName = f.FieldName, FieldDataType = DataType.String, DataValue = row[f.FieldName] })
                    .ToList();
                List<WhereClause> wheres = keys.Select(f => WhereClause.Equal(f.FieldName, row[f.FieldName])).ToList();
                database.UpdateData(tableName, fields, wheres);
            }
        }
    }
}
