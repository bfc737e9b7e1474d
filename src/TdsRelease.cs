/*
 * Declares a typed DataSet with one Release table keyed by ReleaseID. Rows are made with
 * NewReleaseRow, filled through ReleaseRow's typed properties, then attached with AddReleaseRow.
 * FindByReleaseID and the int indexer read them back as ReleaseRow. The NewRowFromBuilder override
 * makes every row the table creates a ReleaseRow, which is what keeps those casts valid.
 */
using System;
using System.Data;

/// <summary>
/// Typed DataSet of releases, as the support service sends them (ReadXml) and as
/// MainService.LoadReleaseFromFile builds one for a local file.
/// </summary>
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class TdsRelease : DataSet
{
    private ReleaseDataTable tableRelease;

    public TdsRelease()
    {
        this.DataSetName = "TdsRelease";
        this.tableRelease = new ReleaseDataTable();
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
            this.TableName = "Release";
            // A row added without an explicit ReleaseID gets the next number from seed 1, so three
            // such rows get 1, 2 and 3.
            DataColumn id = this.Columns.Add("ReleaseID", typeof(int));
            id.AutoIncrement = true;
            id.AutoIncrementSeed = 1;
            this.Columns.Add("Name", typeof(string));
            this.Columns.Add("Description", typeof(string));
            this.Columns.Add("ReleaseVersion", typeof(decimal));
            this.Columns.Add("DatabaseTypeCode", typeof(string));
            this.Columns.Add("Enabled", typeof(bool));
            this.Columns.Add("MinDbVersion", typeof(decimal));
            this.Columns.Add("MinReleaseVersion", typeof(decimal));
            this.Columns.Add("ReleaseDate", typeof(DateTime));
            this.Columns.Add("Payload", typeof(string));
            this.Columns.Add("ModuleCode", typeof(string));
            this.Columns.Add("ReleaseTypeCode", typeof(string));
            // As primary key, ReleaseID must be unique and non-null: adding a second row with an
            // existing ID throws ConstraintException. The key is also what Rows.Find searches.
            this.PrimaryKey = new DataColumn[] { id };
        }

        /// <summary>
        /// Casts the row at that position; an index outside 0 to Count - 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public ReleaseRow this[int index]
        {
            get { return (ReleaseRow)this.Rows[index]; }
        }

        public int Count
        {
            get { return this.Rows.Count; }
        }

        /// <summary>
        /// The row is detached: it has the table's schema but is not in Rows until AddReleaseRow,
        /// so Count and Find do not see it yet.
        /// </summary>
        public ReleaseRow NewReleaseRow()
        {
            return (ReleaseRow)this.NewRow();
        }

        public void AddReleaseRow(ReleaseRow row)
        {
            this.Rows.Add(row);
        }

        /// <summary>
        /// Rows.Find returns null when no row has that key, and casting null leaves null, so
        /// callers must check the result.
        /// </summary>
        public ReleaseRow FindByReleaseID(int releaseID)
        {
            return (ReleaseRow)this.Rows.Find(releaseID);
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

        public int ReleaseID
        {
            get { return (int)this["ReleaseID"]; }
            set { this["ReleaseID"] = value; }
        }

        public string Name
        {
            get { return this["Name"] as string; }
            set { this["Name"] = value; }
        }

        public string Description
        {
            get { return this["Description"] as string; }
            set { this["Description"] = value; }
        }

        /// <summary>
        /// The value-type getters cast the stored value directly, so a DBNull throws
        /// InvalidCastException. A column never set, or missing from loaded XML, does this. The
        /// string getters return null instead.
        /// </summary>
        public decimal ReleaseVersion
        {
            get { return (decimal)this["ReleaseVersion"]; }
            set { this["ReleaseVersion"] = value; }
        }

        public string DatabaseTypeCode
        {
            get { return this["DatabaseTypeCode"] as string; }
            set { this["DatabaseTypeCode"] = value; }
        }

        public bool Enabled
        {
            get { return (bool)this["Enabled"]; }
            set { this["Enabled"] = value; }
        }

        public decimal MinDbVersion
        {
            get { return (decimal)this["MinDbVersion"]; }
            set { this["MinDbVersion"] = value; }
        }

        public decimal MinReleaseVersion
        {
            get { return (decimal)this["MinReleaseVersion"]; }
            set { this["MinReleaseVersion"] = value; }
        }

        public DateTime ReleaseDate
        {
            get { return (DateTime)this["ReleaseDate"]; }
            set { this["ReleaseDate"] = value; }
        }

        public string Payload
        {
            get { return this["Payload"] as string; }
            set { this["Payload"] = value; }
        }

        public string ModuleCode
        {
            get { return this["ModuleCode"] as string; }
            set { this["ModuleCode"] = value; }
        }

        public string ReleaseTypeCode
        {
            get { return this["ReleaseTypeCode"] as string; }
            set { this["ReleaseTypeCode"] = value; }
        }
    }
}
