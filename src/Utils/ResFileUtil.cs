namespace Jaldetia.Configurator.Utils
{
    using System;
    using System.IO;
    using System.Reflection;

    public static class ResFileUtil
    {
		public static Stream GetStreamFromAssemblyManifestResource(string fileName)
		{
			Assembly thisexe = Assembly.GetExecutingAssembly(); 
			// Resource names are prefixed with the assembly name, e.g.
			// "Jaldetia.Configurator.x.xml". This assumes that name equals the default namespace. A
			// missing resource returns null.
			string pathTofile = String.Format("{0}.{1}", thisexe.GetName().Name, fileName);
			return thisexe.GetManifestResourceStream(pathTofile);
		}
    }
}
