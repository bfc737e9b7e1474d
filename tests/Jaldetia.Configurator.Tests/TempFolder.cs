/*
 * Creates and returns a new empty folder, named by a GUID without dashes, under a shared
 * jaldetia-tests folder in the temp path.
 */
using System;
using System.IO;

namespace Jaldetia.Configurator.Tests
{
    public static class TempFolder
    {
        public static string Create()
        {
            string path = Path.Combine(Path.GetTempPath(), "jaldetia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
