/*
 * Shows the TdsSetting Setting table in a grid, and edits go straight into that table's rows. Once
 * binding finishes, every column except SettingValue is locked. Closing with any result other than
 * OK rolls the DataSet back, so the caller sees changes only after an OK close.
 */
namespace Jaldetia.Configurator.Forms
{
    using System.Windows.Forms;

    /// <summary>
    /// A grid of the instance's editable settings; only the values can be changed.
    /// </summary>
    public class SettingsForm : FieldDialog
    {
        private readonly DataGridView dataGridViewSettings = new DataGridView();
        private readonly TdsSetting _settings;

        public SettingsForm(TdsSetting settings) : base("Edit settings")
        {
            _settings = settings;
            dataGridViewSettings.Name = "dataGridViewSettings";
            dataGridViewSettings.SetBounds(12, 12, 600, 320);
            dataGridViewSettings.AllowUserToAddRows = false;
            dataGridViewSettings.AllowUserToDeleteRows = false;
            // Binding to the caller's own table means grid edits change its rows in place, with no
            // copy kept here.
            dataGridViewSettings.DataSource = settings.Setting;
            Controls.Add(dataGridViewSettings);
            buttonOK.SetBounds(444, 344, 80, 28);
            buttonCancel.SetBounds(532, 344, 80, 28);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            ClientSize = new System.Drawing.Size(624, 384);
            // The grid creates its columns during binding, so read-only flags can only be set
            // after DataBindingComplete.
            dataGridViewSettings.DataBindingComplete += delegate
            {
                foreach (DataGridViewColumn column in dataGridViewSettings.Columns)
                {
                    column.ReadOnly = column.DataPropertyName != "SettingValue";
                }
            };
            FormClosing += delegate
            {
                // Commits a cell still being edited to its row before the result is checked, so
                // that value is kept or rolled back with the rest.
                dataGridViewSettings.EndEdit();
                if (DialogResult != DialogResult.OK)
                {
                    // RejectChanges reverts every change made since the DataSet's last
                    // AcceptChanges, including any made before this form opened.
                    _settings.RejectChanges();
                }
            };
        }
    }
}
