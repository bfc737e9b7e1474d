/*
 * Holds one prototype of each system setting that can appear in the ASP include file and produces
 * parsed copies of them. A line counts as a setting when it contains some prototype's Name
 * anywhere and also contains an equals sign. GetSystemSettingFromString clones the matching
 * prototype and lets the clone read its value from the line. Template files are mapped by file
 * name to their own setting types instead.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Jaldetia.Configurator.SystemSetting
{
    public class SystemSettingFactory
    {
        /// <summary>
        /// Prototypes are never handed out; callers receive clones.
        /// </summary>
        List<IJaldetiaSystemSetting> _ssList = new List<IJaldetiaSystemSetting>(25);

        public SystemSettingFactory()
        {

            _ssList.Add(new ssArticleCaching());
            _ssList.Add(new ssDatabaseType());
            _ssList.Add(new ssConnectionString());
            _ssList.Add(new ssWebEditCustomLinks());
            _ssList.Add(new ssMailComponentType());
            _ssList.Add(new ssWebEditCustomLinks());
            _ssList.Add(new ssUploadComponentType());
            _ssList.Add(new ssPhysicalPathForFiles());
            _ssList.Add(new ssPhysicalPathForFileCases());
            _ssList.Add(new ssPhysicalPathFileAssets());
            _ssList.Add(new ssWebEditUrl());
            _ssList.Add(new ssStartingDirectory());
            _ssList.Add(new ssImageDirectory());
            _ssList.Add(new ssAssetImageDirectory());
            _ssList.Add(new ssDirectoryExcludes());
            _ssList.Add(new ssTemplateDirectory());
            _ssList.Add(new ssBgDirectory());
            _ssList.Add(new ssAttachTmpDirectory());
            _ssList.Add(new ssTmpDirectoryExpire());
            _ssList.Add(new ssSessionType()); 
            _ssList.Add(new ssDisableHiddenTicketRules()); 
            _ssList.Add(new ssDisablePublicButtons());
        }

		/// <summary>
		/// Gets the system setting.
		/// </summary>
		/// <param name="lineToRead">The line to read.</param>
		/// <returns></returns>
        public IJaldetiaSystemSetting GetSystemSettingFromString(string lineToRead)
		{ 
			IJaldetiaSystemSetting rSetting = null;
			// The loop does not stop at a match, so when a line contains several prototype names,
			// the last one in list order is returned. Null means no match.
			foreach(IJaldetiaSystemSetting aSetting in _ssList )
			{
				if(lineToRead.IndexOf(aSetting.Name) >= 0  && lineToRead.IndexOf("=") >= 0)
				{
                    rSetting = (IJaldetiaSystemSetting)aSetting.Clone();
                    // Directory-exclude settings read their value through the two-argument
                    // overload with false; all others use the one-argument form.
                    if (!(aSetting is ssDirectoryExcludes))
                    {
                        rSetting.SetValue(lineToRead);
                    }
                    else
                    {
                        rSetting.SetValue(lineToRead, false);
                    }
				}
			}

			return rSetting;
		}

        /// <summary>
        /// Determines whether [is system setting] [the specified line to read].
        /// </summary>
        /// <param name="lineToRead">The line to read.</param>
        /// <returns>
        /// 	<c>true</c> if [is system setting] [the specified line to read]; otherwise, <c>false</c>.
        /// </returns>
        public Boolean IsSystemSetting(string lineToRead)
        {
            // Same test as GetSystemSettingFromString, but returns at the first match.
            foreach (IJaldetiaSystemSetting aSetting in _ssList)
            {
                if (lineToRead.IndexOf(aSetting.Name) >= 0 && lineToRead.IndexOf("=") >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        public IJaldetiaSystemSetting GetSystemSettingFromFileName(string path)
        {
            FileInfo fi = new FileInfo(path);
            IJaldetiaSystemSetting aSetting = null;
            
            // Only the file-name part counts, compared case-sensitively. These are the four
            // templates Backup exports, and any other name yields null.
            switch (fi.Name)
            {
                case "508_compliant.htm":
                    aSetting = new ssHtmlTemplate508Compliant();
                    break;
                case "admin.htm":
                    aSetting = new ssHtmlTemplateAdmin();
                    break;
                case "intranet.htm":
                    aSetting = new ssHtmlTemplateIntranet();
                    break;
                case "user.htm":
                    aSetting = new ssHtmlTemplateUser();
                    break;
            }
            return aSetting;
        }
    }
}
