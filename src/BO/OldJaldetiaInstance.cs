/*
 * Wraps an existing installation's root folder. The constructor checks the folder once with
 * JaldetiaPathValidator and records the result, and three export flags are held for callers to set
 * and read. The settings file is produced lazily: the first read of XmlFileLocation runs the
 * settings backup and keeps the path of the file it wrote.
 */
using System.Security;
using System.Reflection;
using System.IO;
using System.Web;
using Microsoft.Web.Administration;
using log4net;
using Jaldetia.Configurator.DB;
using Jaldetia.Configurator.Utils;

namespace Jaldetia.Configurator.BO
{
   public class OldJaldetiaInstance
    {
       private string _jaldetiaRoot;
       /// <summary>
       /// Set only in the constructor, so assigning JaldetiaRoot later does not re-check the path.
       /// </summary>
       public bool _isValid = false;

       private string xmlFileLocation;
       public bool ExportSettings 
       { 
           get { return exportSettings; }
           set { exportSettings = value; }
       }
       public bool ExportFiles
       {
           get { return exportFiles; }
           set { exportFiles = value; }
       }
       public bool ExportOverwrite
       {
           get { return exportOverwrite; }
           set { exportOverwrite = value; }
       }
       private bool exportSettings;
       private bool exportFiles;
       private bool exportOverwrite;
        public OldJaldetiaInstance(string jaldetiaRoot)
        {
            _jaldetiaRoot = jaldetiaRoot;
            if (JaldetiaPathValidator.IsValidJaldetiaPath(_jaldetiaRoot))
            {
                _isValid  = true;
                return;
            }
            _isValid = false;
        }

        public bool IsValid
        {
            get { return _isValid; }
        }

        public string JaldetiaRoot
        {
            get { return _jaldetiaRoot; }
            set { _jaldetiaRoot = value; }
        }

        public string  XmlFileLocation
        {
            get 
            {
                // If the backup fails the location stays empty, so every later read runs the
                // backup again.
                if (string.IsNullOrEmpty(xmlFileLocation))
                {
                    ReadCommonIncSettingsToXMLFile();
                }
                return xmlFileLocation; }
            set { xmlFileLocation = value; }
        }

        

        private void ReadCommonIncSettingsToXMLFile()
        {
            string Message = string.Empty;
            AspSystemSettingsToXMLFacade ss = new AspSystemSettingsToXMLFacade(_jaldetiaRoot);
            // Backup returns 1 on success with the written file's path in Message; any other code
            // leaves error text in Message.
            int retCode = ss.Backup(out Message);

            if (retCode == 1)
            {
                if (File.Exists(Message))
                {
                    xmlFileLocation = Message;

                }
                else Message = string.Format("Could not find settings stored in file {0}", Message);
            }
            else // ERROR
                Message = string.Format("Could not get settings from common_inc: {0}", Message);
            // Logged only when no file was kept; Message then holds one of the two error texts.
            if (xmlFileLocation == null)
                Log.Error(Message);
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
