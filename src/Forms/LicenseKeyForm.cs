namespace Jaldetia.Configurator.Forms
{
    using System.Windows.Forms;

    /// <summary>
    /// Asks for a new licence key.
    /// </summary>
    public class LicenseKeyForm : FieldDialog
    {
        private readonly TextBox textBoxLicenseKey = new TextBox();

        public LicenseKeyForm() : base("New licence key")
        {
            AddField(textBoxLicenseKey, "textBoxLicenseKey", "Licence key:");
            FinishLayout();
        }

        public string LicenseKey
        {
            get { return textBoxLicenseKey.Text.Trim(); }
        }
    }
}
