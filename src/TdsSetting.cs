/*
 * Declares a typed DataSet with one Setting table of four string columns keyed by SettingCode. The
 * NewRowFromBuilder override makes every row a SettingRow. Rows are built with NewSettingRow,
 * attached with AddSettingRow and found again with FindBySettingCode. Each row property returns
 * null for a DBNull value.
 */
namespace Jaldetia.Configurator
{
    using System;
    using System.Data;

    /// <summary>
    /// Typed DataSet of the editable settings (DbUtils.GetEditableSettings), edited in the settings
    /// grid and saved by SettingsToDB.SaveSettingChanges.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class TdsSetting : DataSet
    {
        private SettingDataTable tableSetting;

        public TdsSetting()
        {
            this.DataSetName = "TdsSetting";
            this.tableSetting = new SettingDataTable();
            this.Tables.Add(this.tableSetting);
        }

        public SettingDataTable Setting
        {
            get { return this.tableSetting; }
        }

        public class SettingDataTable : DataTable
        {
            public SettingDataTable()
            {
                this.TableName = "Setting";
                DataColumn code = this.Columns.Add("SettingCode", typeof(string));
                this.Columns.Add("SettingDescription", typeof(string));
                // The settings grid keeps only the column with this exact name editable, so
                // renaming it would lock every column there.
                this.Columns.Add("SettingValue", typeof(string));
                this.Columns.Add("SettingDataTypeCode", typeof(string));
                // As primary key, SettingCode must be unique and non-null; adding a duplicate code
                // throws ConstraintException.
                this.PrimaryKey = new DataColumn[] { code };
            }

            public SettingRow NewSettingRow()
            {
                return (SettingRow)this.NewRow();
            }

            public void AddSettingRow(SettingRow row)
            {
                this.Rows.Add(row);
            }

            /// <summary>
            /// Returns null for an unknown code. Key matching follows the table's CaseSensitive
            /// flag, false by default, so "abc" finds a row coded "ABC".
            /// </summary>
            public SettingRow FindBySettingCode(string settingCode)
            {
                return (SettingRow)this.Rows.Find(settingCode);
            }

            protected override Type GetRowType()
            {
                return typeof(SettingRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SettingRow(builder);
            }
        }

        public class SettingRow : DataRow
        {
            internal SettingRow(DataRowBuilder rb) : base(rb)
            {
            }

            public string SettingCode
            {
                get { return this["SettingCode"] as string; }
                set { this["SettingCode"] = value; }
            }

            public string SettingDescription
            {
                get { return this["SettingDescription"] as string; }
                set { this["SettingDescription"] = value; }
            }

            public string SettingValue
            {
                get { return this["SettingValue"] as string; }
                set { this["SettingValue"] = value; }
            }

            public string SettingDataTypeCode
            {
                get { return this["SettingDataTypeCode"] as string; }
                set { this["SettingDataTypeCode"] = value; }
            }
        }
    }
}
