using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// The stand-ins for IIS and the Windows tools, as the start command lays them out: stubs/bin
    /// first on PATH, and a working folder whose inetsrv holds w3wp.exe (Mono's %System% is empty).
    /// </summary>
    public static class Hosts
    {
        public static string RepositoryRoot
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                {
                    dir = dir.Parent;
                }
                return dir.FullName;
            }
        }

        /// <summary>
        /// Makes a new working folder holding inetsrv\w3wp.exe the current directory.
        /// </summary>
        public static string EnterWorkingFolder()
        {
            string stubsBin = Path.Combine(Path.Combine(RepositoryRoot, "stubs"), "bin");
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(stubsBin))
            {
                Environment.SetEnvironmentVariable("PATH", stubsBin + Path.PathSeparator + path);
            }
            string folder = TempFolder.Create();
            Directory.CreateDirectory(Path.Combine(folder, "inetsrv"));
            File.Copy(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inetsrv"), "w3wp.exe"), Path.Combine(Path.Combine(folder, "inetsrv"), "w3wp.exe"));
            Environment.CurrentDirectory = folder;
            return folder;
        }
    }
}
