namespace Jaldetia.Configurator.FileParsing
{
	using System;
	using System.IO;
    using System.Text;
    using System.Xml.XPath;
    using System.Xml.Xsl;
	using log4net;

	using Jaldetia.Configurator.SystemSetting;
    using Jaldetia.Configurator.Utils;

	/// <summary>
	/// Represents the Jaldetia ASP Includes file....valid path is FULLY QUALIFIED path to common_inc.asp.
	/// If file is valid, the system settings it contains will be extracted/parsed.  Note that
	/// only system settings contained between DATABASE TYPE CASE statements will be brought back
	/// in the collection.
	/// </summary>
	public class AspIncludeFileParser : AbstractFileParser
	{
		public AspIncludeFileParser (string path)
		{
			// Settings are only read when the path names an existing file called
			// JaldetiaPathValidator.CoreFileName. Otherwise _path stays unset.
			FileInfo fi = new FileInfo(path);
			if (fi.Exists && fi.Name.Equals(JaldetiaPathValidator.CoreFileName))
			{
				_path = path;
				this.RetrieveSystemSettings();
			}
		}

		public override void RetrieveSystemSettings()
		{
			bool needsCaseStatement = false;
			_systemSettings.Clear();

			TextFileReader tfr = new TextFileReader(this.Path);
			SystemSettingFactory ssf = new SystemSettingFactory();

			// Connection strings count only right after a Case line for the chosen database type.
			// Each such Case admits just one connection string, and all other settings are always
			// kept.
			foreach(string line in tfr.GetUncommentedLines("'"))
			{
				if (isRelevantDatabaseTypeCaseStatement(line))
					needsCaseStatement = true;

				IJaldetiaSystemSetting newSetting = ssf.GetSystemSettingFromString(line);
				if (newSetting != null)
				{
					//add ConnectionString parameters only after a relevant case statement, all other settings always
					if (needsCaseStatement && newSetting is ssConnectionString || !( newSetting is ssConnectionString ) )
					{
						_systemSettings.Add(newSetting);
						
						//turn off needsCaseStatement
						if (needsCaseStatement) needsCaseStatement = false;
					}

				}
			}
		}

		public string GetTemplatePath()
		{
			string templatePath = string.Empty;
			FileInfo fi = new FileInfo(Path);

			// should be in the code_templates directory in the jaldetia root
			fi = new FileInfo(fi.DirectoryName + "\\code_templates\\common_inc_template.xsl");

			// check if we find the file at the desired location
			if (fi.Exists)
			{
				templatePath = fi.FullName;
			}
			
			return templatePath;
		}

		public int CreateAspFileFromDb(out string message, string templateLocation, string commonIncLocation, string xml)
		{
			message = string.Empty;
			if (! File.Exists(templateLocation))
			{
				message = "Cannot find common_inc template file.";
				return -1;
			}
			
			StreamWriter fw = null;
			try
			{
                XslTransform xLandT = new XslTransform();
                xLandT.Load(templateLocation);

                // The output is written as ASCII, so any non-ASCII character in a setting becomes
                // "?". The false flag replaces the existing file.
                fw = new StreamWriter(commonIncLocation, false, System.Text.Encoding.ASCII);

                XPathDocument xPathDoc = new XPathDocument(new StringReader(xml));
                xLandT.Transform(xPathDoc, null, fw);
                fw.Close();
            }
			catch (Exception ex)
			{
				if (fw != null) fw.Close();
				message = ex.Message;
				return -1;
			}

			return 1;

		}

		#region ** little helpers
		private bool isRelevantDatabaseTypeCaseStatement(string line)
		{
			bool retVal = false;
			// Uses the settings gathered so far, so the database type must appear in the file
			// above its Case lines to be matched.
			foreach(IJaldetiaSystemSetting ss in base.SystemSettings)
			{
				if (ss is ssDatabaseType && !ss.Value.Equals(string.Empty))
				{
					if (line.IndexOf("Case " + ss.Value) >= 0)
					{
						retVal = true;
						break;
					}
				}
			}
			return retVal;
		}

		private string uncomment(string line)
		{
			string tline = line.Trim();
			if (tline.IndexOf("'", 0) == 0)
			{
				tline = tline.Substring(1, tline.Length - 1);
			}
			return tline;
		}

		private string comment(string line)
		{
			string tline = line.Trim();
			if (tline.IndexOf("'", 0) < 0)
			{
				tline = "'" + tline;
			}
			return tline;
		}
		#endregion

	}
}
