/*
 * Copies site content from an older installation root into the current one. On first use,
 * CopyFiles loads the list of relative directories through LoadCopyTargets. It copies each of
 * those directories that exists under the old root, never overwriting app\Images. It then copies
 * the content_templates .htm and .html files with overwrite turned on. It returns an empty string
 * on success and an error text otherwise.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Jaldetia.Configurator.Utils;
using System.Reflection;
using Jaldetia.Configurator.DB;

namespace Jaldetia.Configurator
{
	/// <summary>
    /// Copies site files from an old installation into the current one.
	/// </summary>
	public class ImportProcess
	{
        //log4net Logger
        protected static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps a directory relative to the old root to the relative directory it is copied into
        /// under the current root. It is filled once and reused by later calls on the same
        /// instance, even when those calls pass a different old root.
        /// </summary>
        Dictionary<string, string> _copyTargets;
        /// <summary>
        /// Destination directories whose existing files are kept, whatever the caller's overwrite
        /// flag says.
        /// </summary>
        IList _neverOverwrite;

        /// <summary>
        /// Copys the files.
        /// </summary>
        /// <param name="oldJaldetiaRoot">The old jaldetia root.</param>
        /// <param name="currentJaldetiaRoot">The current jaldetia root.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <returns></returns>
		public string CopyFiles(string oldJaldetiaRoot, string currentJaldetiaRoot, bool overwrite)
        {
            string dMessage = string.Empty;
            Log.InfoFormat("Setting Perms.");
            FileUtils _fileUtils = new FileUtils();
            Log.InfoFormat("Getting additional copy targets.");
            if (_copyTargets == null || _copyTargets.Count == 0)
            {
                this.LoadCopyTargets(oldJaldetiaRoot);
            }

            if (_copyTargets == null || _copyTargets.Count == 0 || _neverOverwrite == null)
            {
                return "Error loading target directories.";
            }

            //Files\ FILEASSETS\ FILECASES\ UploadedFiles\ sites\app\images\
            string sOldPath = string.Empty;
            string sDestPath = string.Empty;
            bool _overwrite = overwrite;
            try
            {
                foreach (string sTarget in this._copyTargets.Keys)
                {
                    if (!string.IsNullOrEmpty(sTarget))
                    {
                        sOldPath = Path.Combine(oldJaldetiaRoot, sTarget);
                        sDestPath = Path.Combine(currentJaldetiaRoot, _copyTargets[sTarget]);
                        // Source directories that are missing are skipped without a message.
                        // Missing destinations are created.
                        if (Directory.Exists(sOldPath))
                        {
                            if (!Directory.Exists(sDestPath))
                            {
                                Directory.CreateDirectory(sDestPath);
                            }

                            // This is checked per target, so after app\Images forces false, the
                            // caller's flag applies again to the next target.
                            if (_neverOverwrite.Contains(_copyTargets[sTarget] ))
                            {
                                _overwrite = false;
                            }
                            else
                            {
                                _overwrite = overwrite;
                            }
                            xDirectory.Copy(sOldPath, sDestPath, _overwrite);
                        }
                    }                     
                }
            }
            catch (Exception exx)
            {
                // Any failure in this loop stops the whole copy, including the content_templates
                // step below.
                Log.ErrorFormat("Exception copying files: {0}", exx.Message);
                return exx.Message;
            }
            // special case content_templates, we need to make sure we don't reverse engineer
            // any upgraded templates...
            string relativeContentTemplatesDir = "app\\admin\\virtual\\content_templates";
            string sourceDir = Path.Combine(oldJaldetiaRoot, relativeContentTemplatesDir);
            string destDir = Path.Combine(currentJaldetiaRoot, relativeContentTemplatesDir);
            IDictionary<string, string> copyTargets = new Dictionary<string, string>();
            string fileName = string.Empty;

            DirectoryInfo sourceInfo = new DirectoryInfo(sourceDir);
            // The ? wildcard matches zero or one character, so both .htm and .html files are
            // taken. This part sits outside the try, so a missing source directory throws to the
            // caller.
            foreach (FileInfo origin in sourceInfo.GetFiles("*.htm?"))
            {
                fileName = Path.Combine(destDir, origin.Name);
                copyTargets.Add(origin.FullName, fileName);
            }

            Log.InfoFormat("Content_template target count: {0}", copyTargets.Count);

            // Each template overwrites the file of the same name in the new root.
            int result = _fileUtils.CopyFiles(out dMessage, copyTargets, true);
            if (result == RecordStatus.Success)
            {
                return string.Empty;
            }
            else
            {
                return string.Format("Error copying content_templates: {0}", dMessage);
            }
        }

        /// <summary>
        /// Loads the copy targets.
        /// </summary>
        /// <param name="oldJaldetiaRoot">The jaldetia root.</param>
        private void LoadCopyTargets(string oldJaldetiaRoot)
        {
            this._copyTargets = new Dictionary<string, string>();
            _copyTargets.Add("files", "files");
            _copyTargets.Add("fileassets", "fileassets");
            _copyTargets.Add("filecases", "filecases");
            _copyTargets.Add("pc_inventory", "pc_inventory");
            _copyTargets.Add("app\\Images", "app\\Images");
            IList<string> _jaldetiaDirectories = new List<string>();
            _jaldetiaDirectories.Add("asset_images");
            _jaldetiaDirectories.Add("awt");
            _jaldetiaDirectories.Add("content_templates");
            _jaldetiaDirectories.Add("css");
            _jaldetiaDirectories.Add("templates");
            _jaldetiaDirectories.Add("tmp");

            string rel_path = string.Empty;
            string virtual_sites = string.Format("{0}\\app\\admin\\virtual",oldJaldetiaRoot);
            // A missing app\admin\virtual directory under the old root throws here.
            DirectoryInfo di = new DirectoryInfo(virtual_sites);
            string sDir = string.Empty;
            // Each virtual site under the old root that is not one of the six built-in directories
            // becomes its own target, and the name test is case-sensitive. For old subdirectories
            // css and sales, only app\admin\virtual\sales is added. content_templates is left out
            // here because CopyFiles handles it separately.
            foreach (DirectoryInfo dir in di.GetDirectories())
            {
                sDir = dir.Name;
                if (!_jaldetiaDirectories.Contains(sDir))
                {
                    rel_path = string.Format("app\\admin\\virtual\\{0}", sDir);
                    _copyTargets.Add(rel_path, rel_path);
                }
            }
            _neverOverwrite = new List<string>();
            _neverOverwrite.Add("app\\Images");
        }
    }
}
