namespace Jaldetia.Configurator
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The configurator's start: the main window, or with four arguments (jaldetiaRoot,
    /// connectionString, licenseKey, webRoot) an install completed without user interaction.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 4)
            {
                string message;
                int result = new BulkProcess().CompleInstall(out message, args[0], args[1], args[2], args[3]);
                Console.WriteLine(message);
                return result == RecordStatus.Success ? 0 : 1;
            }

            Application.EnableVisualStyles();
            Application.Run(new Forms.MainForm());
            return 0;
        }
    }
}
