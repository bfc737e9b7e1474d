namespace Jaldetia.Configurator.Utils
{
    using System;
    using System.IO;
    using Jaldetia.Configurator.BO;

    /// <summary>
    /// Recursive directory copy. The instance form reports each copied file through FileProgress;
    /// the static forms copy quietly.
    /// </summary>
    public class xDirectory
    {
        public delegate void FileProgressDelegate(object sender, ProgressBarEventArgs e);
        public event FileProgressDelegate FileProgress;

        private int _fileCount;

        /// <summary>
        /// Copies source into destination, creating folders as needed. A null file or folder filter
        /// takes every file or folder; progressMax is the Max the progress events report against.
        /// </summary>
        public void InstanceCopy(DirectoryInfo source, DirectoryInfo destination, string fileFilter, string directoryFilter, bool overwrite, int progressMax)
        {
            _fileCount = 0;
            CopyTree(source, destination, fileFilter ?? "*", directoryFilter ?? "*", overwrite, progressMax);
        }

        public static void Copy(DirectoryInfo source, DirectoryInfo destination)
        {
            Copy(source, destination, true);
        }

        public static void Copy(string source, string destination, bool overwrite)
        {
            Copy(new DirectoryInfo(source), new DirectoryInfo(destination), overwrite);
        }

        public static void Copy(DirectoryInfo source, DirectoryInfo destination, bool overwrite)
        {
            new xDirectory().InstanceCopy(source, destination, null, null, overwrite, 0);
        }

        private void CopyTree(DirectoryInfo source, DirectoryInfo destination, string fileFilter, string directoryFilter, bool overwrite, int progressMax)
        {
            if (!source.Exists)
            {
                throw new DirectoryNotFoundException(string.Format("Source directory not found: {0}", source.FullName));
            }
            if (!destination.Exists)
            {
                destination.Create();
            }

            foreach (FileInfo file in source.GetFiles(fileFilter))
            {
                string target = Path.Combine(destination.FullName, file.Name);
                // An existing file is kept when overwrite is off.
                if (overwrite || !File.Exists(target))
                {
                    file.CopyTo(target, true);
                }
                _fileCount++;
                if (FileProgress != null)
                {
                    ProgressBarEventArgs e = new ProgressBarEventArgs();
                    e.Max = progressMax;
                    e.Current = _fileCount;
                    FileProgress(this, e);
                }
            }

            foreach (DirectoryInfo dir in source.GetDirectories(directoryFilter))
            {
                CopyTree(dir, new DirectoryInfo(Path.Combine(destination.FullName, dir.Name)), fileFilter, directoryFilter, overwrite, progressMax);
            }
        }
    }
}
