/*
 * Defines a one-table typed DataSet whose row class exposes its three string columns read-only.
 * Its table overrides GetRowType and NewRowFromBuilder, so every row the DataSet creates,
 * including rows ReadXml loads, is a ReleaseRow and can be cast to one.
 */
namespace Jaldetia.Configurator.Release
{
    using System;
    using System.Data;

    /// <summary>
    /// Typed DataSet of a report pack: each Release row is one SQL script with its SHA1 hash and
    /// DSA signature (both base64), read with ReadXml from the inflated pack.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class JaldetiaSQLScriptRelease : DataSet
    {
        private ReleaseDataTable tableRelease;

        public JaldetiaSQLScriptRelease()
        {
            this.DataSetName = "JaldetiaSQLScriptRelease";
            this.tableRelease = new ReleaseDataTable();
            // A table reaches ReadXml only once it is in Tables, where it is matched by name.
            this.Tables.Add(this.tableRelease);
        }

        public ReleaseDataTable Release
        {
            get { return this.tableRelease; }
        }

        public class ReleaseDataTable : DataTable
        {
            public ReleaseDataTable()
            {
                // ReadXml fills tables and columns by name, so these names must match the pack's
                // element names.
                this.TableName = "Release";
                this.Columns.Add("SQLScript", typeof(string));
                this.Columns.Add("Hash", typeof(string));
                this.Columns.Add("Signature", typeof(string));
            }

            protected override Type GetRowType()
            {
                return typeof(ReleaseRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ReleaseRow(builder);
            }
        }

        public class ReleaseRow : DataRow
        {
            internal ReleaseRow(DataRowBuilder rb) : base(rb)
            {
            }

            public string SQLScript
            {
                // The as cast turns a DBNull value, such as an element missing from the XML, into
                // null instead of throwing.
                get { return this["SQLScript"] as string; }
            }

            public string Hash
            {
                get { return this["Hash"] as string; }
            }

            public string Signature
            {
                get { return this["Signature"] as string; }
            }
        }
    }
}
