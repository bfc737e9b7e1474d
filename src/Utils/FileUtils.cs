using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.AccessControl;

using log4net;

using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.BO.CopyRules;

namespace Jaldetia.Configurator.Utils
{
    /// <summary>
    /// File and ACL helpers for the upgrade. Public int methods return 1 on success and -1 on
    /// failure, with details in message.
    /// </summary>
    public class FileUtils
    {
        public delegate void FileProgressDelegate(object sender, ProgressBarEventArgs e);
        public event FileProgressDelegate FileProgress;

        protected static readonly ILog Log = LogManager.GetLogger
            (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private UpgradeInfo _ugInfo;
        private string _jaldetiaRootSource;
        private string _jaldetiaRootTarget;
        private int _dirCount;
        /// <summary>
        /// Source dir full path mapped to its DupTarget rule, collected while crawling and copied
        /// after the crawl ends.
        /// </summary>
        private IDictionary<string, RuleBase> _dupTargets;
        
        /// <summary>
        /// Paths relative to the instance root that SetPermissions opens to Everyone.
        /// </summary>
        private string[] _targetDirs = { @"app\admin\virtual",
                                           @"app\tmp",
                                           @"app\com",
                                           @"app\App_Themes",
                                           @"fileemails",
                                           @"temp\unprocessed",
                                           @"temp\DroppedEmails",
                                           @"temp\BouncedEmails",
                                           @"db",
                                           @"filecases",
                                           @"files",
                                           @"fileassets",
                                           @"pc_inventory"};

        public int SetPermissions(out string message, string jaldetiaRoot)
        {
            return SetEveryonePermsOnDirList(out message, jaldetiaRoot, _targetDirs);
        }
        /// <summary>
        /// Sets Everyone permissions on the list of directories in the 
        ///  inherit novoroot
        ///  Targets are all list elements will be given Everyone
        /// </summary>
        /// <param name="jaldetiaRoot"></param>
        /// <param name="dirList"></param>
        /// <returns></returns>
        public int SetEveryonePermsOnDirList(out string message, string jaldetiaRoot, 
            IEnumerable<string> dirList)
        {
            message = string.Empty;

            string tDir = string.Empty;
            DirectoryInfo dInfo = null;
            DirectorySecurity dSecurity = null;

            Log.InfoFormat("Starting ACL Setting under novoroot: {0}", jaldetiaRoot);
            foreach (string dir in dirList)
            {
                tDir = Path.Combine(jaldetiaRoot, dir);

                if (Directory.Exists(tDir))
                {
                    dInfo = new DirectoryInfo(tDir);

                    Log.InfoFormat("Setting ACL (E) for : {0}", tDir);

                    // we could use the acl from the parent, but not working it too hard :-p.
                    dSecurity = dInfo.GetAccessControl();
                    // The rule applies to the folder itself and is inherited by what is created in it.
                    dSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None, AccessControlType.Allow));

                    dInfo.SetAccessControl(dSecurity);
                }
                else
                {
                    message = string.Format("Missing directory: {0}", tDir);
                    return -1;
                }
            }            
            return 1;
        }

        /// <summary>
        /// Creates the specified html directories under the install root if
        ///  they do not exist
        /// </summary>
        /// <param name="jaldetiaRoot"></param>
        /// <param name="dirList"></param>
        public void CreateTopLevelDirs(string jaldetiaRoot, IList<string> dirList)
        {
            DirectoryInfo dInfo = new DirectoryInfo(jaldetiaRoot);
            string tDir = string.Empty;
            foreach (string sDir in dirList)
            {
                tDir = Path.Combine(jaldetiaRoot, sDir);
                if (!Directory.Exists(tDir))
                {
                    Directory.CreateDirectory(tDir);
                }
            }
        }
        /// <summary>
        /// files maps source path to target path. An existing target is skipped unless overwrite is
        /// true. A failed copy is logged and the loop goes on; one failure makes the result -1.
        /// </summary>
        public int CopyFiles(out string message, 
                IDictionary<string, string> files,
                bool overwrite)
        {
            message = string.Empty;
            // anyErrors is true while nothing has failed and is set false on a failure, so the
            // flag reads the reverse of its name.
            bool anyErrors = true;
            StringBuilder sbErrMessage = new StringBuilder();
            if (files == null)
            {
                message = "No files to copy";
                return -1;
            }
            // files is a dictionary with fileLocation as the key, target as the value
            string target = string.Empty;
            foreach (string fileLoc in files.Keys)
            {
                target = files[fileLoc];
                if (!File.Exists(target) || overwrite)
                {
                    try
                    {
                        File.Copy(fileLoc, target, overwrite);
                    }
                    catch (System.Exception ex)
                    {
                        anyErrors = false;
                        sbErrMessage.AppendLine(ex.Message);
                        Log.ErrorFormat("Could not copy: {0} to: {1} msg: {2}", fileLoc, target, ex.Message);
                    }
                }
            }
            message = sbErrMessage.ToString();
            if (!anyErrors)
                return -1;
            else
                return 1;
        }
        /// <summary>
        /// Same contract as CopyFiles, but for whole directories. Errors are collected but not
        /// logged.
        /// </summary>
        public int CopyDirs(out string message, 
                IDictionary<string,string> dirs,
                bool overwrite)
        {
            message = string.Empty;
            bool anyErrors = true;
            StringBuilder sbErrMessage = new StringBuilder();
            if (dirs == null)
            {
                message = "No dirs to copy";
                return -1;
            }
            // files is a dictionary with fileLocation as the key, target as the value
            string target = string.Empty;
            DirectoryInfo tDir;
            foreach (string sourceDir in dirs.Keys)
            {
                target = dirs[sourceDir];

                if (!Directory.Exists(target) || overwrite)
                {
                    try
                    {
                        tDir = new DirectoryInfo(target);
                        // copy using extended class;
                        xDirectory.Copy(new DirectoryInfo(sourceDir), tDir);
                    }
                    catch (System.Exception ex)
                    {
                        anyErrors = false;
                        sbErrMessage.AppendLine(ex.Message);
                    }
                }
            }
            message = sbErrMessage.ToString();
            if (!anyErrors)
                return -1;
            else
                return 1;
        }

        /// <summary>
        /// Walks the source tree from JaldetiaRoot, applying each folder's rules, then runs the
        /// deferred DupTarget copies. A DupTarget failure is only reflected in message; the method
        /// still returns 1.
        /// </summary>
        public int SmartCopy(out string message, string sourceJaldetiaRoot, string destJaldetiaRoot, UpgradeInfo ugInfo)
        {
            message = string.Empty;

            Log.InfoFormat("Starting new smart copy from {0} to {1}", sourceJaldetiaRoot, destJaldetiaRoot);

            _ugInfo = ugInfo;
            _jaldetiaRootSource = sourceJaldetiaRoot;
            _jaldetiaRootTarget = destJaldetiaRoot;
            
            // A fresh map on every call, so dup targets from an earlier SmartCopy are never copied
            // again.
            _dupTargets = new Dictionary<string, RuleBase>();

            int returnValue = -1;

            _dirCount = 0;


            DirectoryInfo jaldetiaRoot = new DirectoryInfo(sourceJaldetiaRoot);
           
            returnValue = CrawlDirectory(out message, "JaldetiaRoot");

            if (returnValue < 1)
                return returnValue;

            if (_dupTargets != null && _dupTargets.Count > 0)
                returnValue = CopyDupTargets(out message);

            return 1;
        }

        private int CopyDupTargets(out string message)
        {
            int returnValue = -1;
            message = string.Empty;
            string targetLoc = string.Empty;
            DupTarget rule = null;

            Log.InfoFormat("Starting copy of dup tagets: {0}", _dupTargets.Count);

            foreach (string sourceDir in _dupTargets.Keys)
            {
                rule = (DupTarget)_dupTargets[sourceDir];

                if (rule == null)
                {
                    Log.ErrorFormat("Could not dig dupTarget rule object from _dupTargets collection. {0}", sourceDir);
                    message = string.Format("Could not get rule object from dupTargets collection: {0}", sourceDir);
                    return -1;
                }
                // DupLocation is relative to the target root. Existing files are renamed using the
                // rule's RenameFormat.
                targetLoc = Path.Combine(_jaldetiaRootTarget, rule.DupLocation);
                
                returnValue = CopyDirContent(out message, sourceDir, targetLoc, rule.Overwrite, rule.RenameFormat, string.Empty);

                if (returnValue < 1)
                {
                    Log.ErrorFormat("Could not copy dup target: {0}", message);
                    return returnValue;
                }
            }
            return 1;
        }

        /// <summary>
        /// sourceDir is relative to the source root and always starts with "JaldetiaRoot", for
        /// example "JaldetiaRoot\app\tmp". Order per folder: create target, rename file, clear
        /// files, copy files, prune extra subfolders, then recurse.
        /// </summary>
        private int CrawlDirectory(out string message, string sourceDir)
        {
            message = string.Empty;
            DirectoryInfo tDirInfo = null;
            string tSource = Path.Combine(_jaldetiaRootSource, sourceDir);
            string target = sourceDir;
            string relPath = string.Empty;

            // trim source dir so rule will work; remove the word JaldetiaRoot from front
            if (sourceDir.Length > "JaldetiaRoot".Length)
            {
                // Drops the "JaldetiaRoot" prefix and keeps the leading separator, so
                // "JaldetiaRoot\app\tmp" becomes "\app\tmp". Rule keys are looked up in that form,
                // whichever separator Path.Combine put between the child folders.
                relPath = sourceDir.Substring("JaldetiaRoot".Length).Replace('/', '\\');
            }

            // Combined without its leading separator, so the target stays under
            // _jaldetiaRootTarget.
            string tTarget = Path.Combine(_jaldetiaRootTarget, relPath.TrimStart('\\'));
            string msg = string.Empty;
            _dirCount++;

            ProgressBarEventArgs pbea = new ProgressBarEventArgs();
            pbea.Min = 0;
            // The progress maximum is a fixed count, so Current can exceed Max on larger trees.
            pbea.Max = 190;
            pbea.Current = _dirCount;
            if (FileProgress != null)
                FileProgress(this, pbea);

            bool preserveChildren = false;
            bool preserveFiles = false;
            // Stays true unless a PreserveFiles rule supplies its own Overwrite. This default also
            // applies to plain copies and NarrowScopeCopy copies.
            bool preserveFilesOverwrite = true;
            ReTarget reTarget = null;
            RenameFile renRule = null;
            NarrowScopeCopy narrowScope = null;
            int returnValue = -1;

            ICollection<RuleBase> rules = null;
            if (_ugInfo.HasRule(relPath))
            {
                rules = _ugInfo.GetRules(relPath);

                // When several rules of one kind are present, the last one wins. DupTarget is the
                // exception: a second DupTarget for the same folder makes Dictionary.Add throw.
                foreach (RuleBase rule in rules)
                {
                    if (string.Compare(rule.RuleCode, "PreserveChildDirs") == 0)
                    {
                        // Do not copy over subdirectories (no real destructive overwrite of directory)
                        preserveChildren = true;
                    }
                    else if(string.Compare(rule.RuleCode, "PreserveFiles") == 0)
                    {
                        // Do not copy over files (no real destructive overwrite of directory)
                        preserveFiles = true;
                        preserveFilesOverwrite = rule.Overwrite;
                    }
                    else if (string.Compare(rule.RuleCode, "DupTarget") == 0)
                    {
                        // Flag dir for separate copy later as a dup target (copy a dir in addition
                        //  to normal copy behavior))
                        _dupTargets.Add(tSource, (DupTarget)rule);
                    }
                    else if (string.Compare(rule.RuleCode, "ReTarget") == 0)
                    {
                        // copy the contents of the source dir into the target dir
                        reTarget = (ReTarget)rule;
                    }
                    else if (string.Compare(rule.RuleCode, "NarrowScopeCopy") == 0)
                    {
                        narrowScope = (NarrowScopeCopy)rule;
                    }
                    else if (string.Compare(rule.RuleCode, "RenameFile") == 0)
                    {
                        // Rename a single file (before copying anything else!)
                        renRule = (RenameFile)rule;
                    }
                }
            }

            // Check target directory existence:
            // ReTarget target is created on the fly, doesn't need to be pre-existing
            DirectoryInfo newDir;
            // A ReTarget folder is never created in the target tree. Its files go to the rule's
            // Destination instead.
            if (!Directory.Exists(tTarget) && reTarget == null)
            {
                // The directory does not exist as it should.  Create it.
                Directory.CreateDirectory(tTarget);

                
                // We have to use a new DirInfo object to get proper result
                newDir = new DirectoryInfo(tTarget);

                // Copy acl of parent dir; ie ensure public write access for package creation
                Directory.SetAccessControl(tTarget, newDir.Parent.GetAccessControl());
            }

            // Before attempting anything else, move and rename the file first 
            //  (so we won't accidentally delete it later)
            if (renRule != null)
            {
                // The rename runs before step 1; otherwise the delete below would remove the file
                // first.
                returnValue = MoveAFile(out message, tTarget, renRule);

                // quit if we had problems
                if(returnValue < 1)
                    return returnValue;

                // mandatory rename (if we fail, overall fail, so this is here)
                msg = message;
            }

            /* Steps */
            // Include a 'preserveFiles' option as well, which will 
            //  just not delete existing files in the target.

            // 1. Remove contents of target directory
            if (preserveFiles || narrowScope != null)
            {
                Log.InfoFormat("Not deleting files in: {0}", tTarget);
            }
            else
            {
                // Runs even when a ReTarget rule is set, and clears the path computed from
                // relPath.
                returnValue = DeleteDirContent(out message, tTarget, msg);
                if (returnValue < 1)
                {
                    Log.ErrorFormat("Could not delete content of: {0}", tTarget);
                    return returnValue;
                }
            }

            // 2. Copy Files into TARGET directory
            if (reTarget != null)
            {
                // Copy the directory contents of this directory, NOT THE DIRECTORY ITSELF
                Log.InfoFormat("Re-targeting files from: {0}", tSource);
                string retCopyTarg = Path.Combine(_jaldetiaRootTarget, reTarget.Destination);

                returnValue = CopyDirContent(out message, tSource, retCopyTarg, reTarget.Overwrite);

                if (returnValue < 1)
                {
                    Log.ErrorFormat("Could not copy content to: {0}", retCopyTarg);
                    return returnValue;
                }
            }
            else
            {
                // This is the normal copy mode (if there is no retarget rule)
                if (narrowScope != null)
                {
                    returnValue = CopyDirContent(out message, tSource, tTarget, preserveFilesOverwrite, string.Empty, narrowScope.FilePattern);
                }
                else
                {
                    returnValue = CopyDirContent(out message, tSource, tTarget, preserveFilesOverwrite);
                }

                if (returnValue < 1)
                {
                    Log.ErrorFormat("Could not copy content to: {0}", tTarget);
                    return returnValue;
                }
            }

            // 3. Remove extra CHILD dirs from target dir (if preserveChildren is false)
            if (preserveChildren)
            {
                Log.InfoFormat("Rule: Preserving Children for directory: {0}", tSource);
            }
            else
            {
                // A target subfolder with no same-named source subfolder is deleted with its
                // contents. Subfolders that exist in both are left for the recursive pass.
                returnValue = DeleteExtraDirs(out message, tSource, tTarget);
                if (returnValue < 1)
                {
                    Log.ErrorFormat("Could not delete extra dirs from: {0}", tTarget);
                    return returnValue;
                }
            }

            // 4. Recurse procedure with sub directories
            DirectoryInfo dirInfo = new DirectoryInfo(tSource);
            string childDir = string.Empty;
            // Recursion follows the source tree, so the first failure anywhere aborts the whole
            // crawl.
            foreach (DirectoryInfo childDirInfo in dirInfo.GetDirectories())
            {
                childDir = Path.Combine(target, childDirInfo.Name);
                
                returnValue = CrawlDirectory(out message, childDir);
                
                if (returnValue < 1)
                {
                    Log.ErrorFormat("Error crawling child dir: {0}", childDir);
                    return returnValue;
                }
            }
            return 1;
        }


        /// <summary>
        /// Renames FileName within destDir to the formatted name. An existing file under the new
        /// name is deleted first. A missing source file counts as success, with message left empty.
        /// </summary>
        private int MoveAFile(out string message, string destDir, RenameFile renFile)
        {
            message = string.Empty;
            string sourceFile = Path.Combine(destDir, renFile.FileName);
            string targetFile = Path.Combine(destDir, this.FormatFileName(renFile.FileName, renFile.RenameFormat));
            if (File.Exists(sourceFile))
            {
                try
                {
                    if (File.Exists(targetFile))
                        File.Delete(targetFile);
                    File.Move(sourceFile, targetFile);
                    message = targetFile;
                    return 1;
                }
                catch (System.Exception ex)
                {
                    message = string.Format("Could not move file: {0} to{1}. Message: {2}", sourceFile, targetFile, ex.Message);
                    Log.Error(message);
                    return -1;
                }
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Deletes only files, not subfolders. The file whose full path equals exception is kept;
        /// read-only flags are cleared first so Delete succeeds.
        /// </summary>
        private int DeleteDirContent(out string message, string targetDir, string exception)
        {
            message = string.Empty;
            DirectoryInfo src = null;
            FileInfo[] files = null;

            // A ReTarget folder may have no counterpart in the target tree: nothing to delete.
            if (!Directory.Exists(targetDir))
                return 1;

            try
            {
                src = new DirectoryInfo(targetDir);
                files = src.GetFiles();

                // delete each file
                foreach (FileInfo file in files)
                {
                    if (!string.IsNullOrEmpty(exception) && file.FullName.Equals(exception))
                    {
                        Log.InfoFormat("NOT Deleting file: {0}", exception);
                        continue;
                    }
                    if (file.IsReadOnly)
                    {
                        file.IsReadOnly = false;
                    }
                    file.Delete();
                }
            }
            catch (System.Exception ex)
            {
                message = string.Format("Failed to delete files from directory {0}", ex.Message);
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Copies only the top-level files of sourceDir, not subfolders. When overwrite is false,
        /// existing targets are skipped. The first failed file stops the copy with -1.
        /// </summary>
        private int CopyDirContent(out string message, string sourceDir, string targetDir, 
            bool overwrite, string renameFormat, string copyPattern)
        {
            message = string.Empty;
            bool rename = false;
            bool isRegexPattern = false;
            string targFile = string.Empty;
            Regex regEX = null;

            if (string.IsNullOrEmpty(copyPattern))
                copyPattern = "*.*";

            // decode 'special' copyPattern = regex:
            if (copyPattern.StartsWith("regex:"))
            {
                // the regEx pattern will come after the colon
                string regString = copyPattern.Substring("regex:".Length);
                regEX = new Regex(regString, RegexOptions.IgnoreCase);
                copyPattern = "*.*";
                isRegexPattern = true;
            }



            // for rename format:  {0} is the file, {1} is the version
            // make sure we are using a rename format
            if(!string.IsNullOrEmpty(renameFormat))
            {
                rename = true;
            }

            /* Targetdir already created in call, and
                // contents were cleared before call */
            DirectoryInfo sourceInf = new DirectoryInfo(sourceDir);

            // copy all the files over
            /* Changed to not alter timestamps */
            foreach (FileInfo file in sourceInf.GetFiles(copyPattern))
            {
                try
                {
                    // make sure we aren't using 'regex' pattern fail replacement
                    // this 'regex' options seems to only filter files without the proper
                    //  pattern used by the post arguments.  Yet the copyPattern still
                    //  has to be '*.*'.

                    if (isRegexPattern && !regEX.IsMatch(file.Name))
                        continue;

                    if (rename)
                    {
                        // renameFormat is a format string in which {0} is the file name and {1}
                        // the version tag. For example "{0}.{1}" turns web.config into
                        // web.config.PriorToVer_ followed by the code version.
                        targFile = Path.Combine(targetDir, this.FormatFileName(file.Name, renameFormat));
                        if (File.Exists(targFile) && !overwrite)
                        {
                            continue;
                        }
                        file.CopyTo(targFile, overwrite);
                    }
                    else
                    {
                        targFile = targetDir;
                        if (File.Exists(Path.Combine(targFile, file.Name)) && !overwrite)
                        {
                            continue;
                        }
                        file.CopyTo(Path.Combine(targFile, file.Name), overwrite);
                    }
                }
                catch (System.Exception ex)
                {
                    message = string.Format("Could not copy file: {0} Message: {1}", file.Name, ex.Message);
                    Log.Error(message);
                    return -1;
                }
            }
            return 1;
        }

        /// <summary>
        /// The version tag falls back to "NoVersion" when no UpgradeInfo has been set, that is,
        /// before SmartCopy has run.
        /// </summary>
        private string FormatFileName(string origFileName, string formatString)
        {
            string verStr = "NoVersion";

            string tempStr = origFileName;

            if (this._ugInfo == null)
            {
                Log.Error("Could not get version number for rename operation.");
            }
            else
            {
                verStr = string.Format("PriorToVer_{0}", _ugInfo.CodeVersion.ToString());
            }
            tempStr = string.Format(formatString, origFileName, verStr);
            return tempStr;
        }

        private int CopyDirContent(out string message, string sourceDir, string targetDir, bool overwrite)
        {
            message = string.Empty;
            // indirect via the 'advanced' copy content function
            return CopyDirContent(out message, sourceDir, targetDir, overwrite, string.Empty, string.Empty);
         }

        public int DeleteFilesRecursively(out string message, string delPath)
        {
            message = string.Empty;

            return DeleteFilesRecursively(out message, delPath, false);
        }
        /// <summary>
        /// Deletes files depth-first. Folders are removed only when deleteDirs is true; otherwise
        /// the empty tree stays.
        /// </summary>
        public int DeleteFilesRecursively(out string message, string delPath, bool deleteDirs)
        {
            message = string.Empty;

            DirectoryInfo dInfo = new DirectoryInfo(delPath);
            try
            {
                foreach (FileInfo file in dInfo.GetFiles())
                {
                    if (file.IsReadOnly)
                    {
                        file.IsReadOnly = false;
                    }
                    file.Delete();
                }
            }
            catch (System.Exception ex)
            {
                message = string.Format("Could not delete file: {0} in {1}", ex.Message, delPath);
                Log.Error(message);
                return -1;
            }
            // now recurse
            int returnValue = -1;
            foreach (DirectoryInfo childDir in dInfo.GetDirectories())
            {
                returnValue = DeleteFilesRecursively(out message, childDir.FullName, deleteDirs);

                if (returnValue < 1)
                    return returnValue;
            }
            if (deleteDirs)
            {
                // DirectoryInfo.Delete without recursion needs the folder to be empty, which the
                // loop above ensures.
                dInfo.Delete();
            }
            return 1;
        }

        /// <summary>
        /// Keys are target child folder names, mapped to true when the folder has no same-named
        /// source child and must go.
        /// </summary>
        private int DeleteExtraDirs(out string message, string sourceDir, string targetDir)
        {
            message = string.Empty;

            // Targetdir already created in call, and
            // contents were cleared before call; a ReTarget folder may have none.
            if (!Directory.Exists(targetDir))
                return 1;

            DirectoryInfo src = new DirectoryInfo(sourceDir);
            DirectoryInfo targ = new DirectoryInfo(targetDir);

            Dictionary<string, bool> sourceChildDirList = new Dictionary<string, bool>();

            // first add all target child dirs to the dictionary
            // default them all to delete
            foreach (DirectoryInfo targChildDir in targ.GetDirectories())
            {
                sourceChildDirList.Add(targChildDir.Name, true);
            }

            // now remove the target dirs for any source dirs in the dict
            // these dirs will not be deleted as they are source dirs
            foreach (DirectoryInfo srcChildDir in src.GetDirectories())
            {
                // Name matching uses the dictionary's default ordinal comparer and is
                // case-sensitive. A source folder that differs only by case leaves the target
                // folder marked for deletion.
                if (sourceChildDirList.ContainsKey(srcChildDir.Name))
                {
                    sourceChildDirList[srcChildDir.Name] = false;
                }
            }

            string targDirToDel = string.Empty;
            // now remove all the contents in the target child dirs
            //  which remain in the target child dirs that existed in source
            foreach (KeyValuePair<string, bool> targetChildDir in sourceChildDirList)
            {
                if (targetChildDir.Value)
                {
                    targDirToDel = Path.Combine(targetDir, targetChildDir.Key);
                    // Files are cleared first, read-only flags included, because the recursive
                    // Directory.Delete below cannot remove read-only files.
                    int returnValue = DeleteFilesRecursively(out message, targDirToDel);
                    if (returnValue < 1)
                        return returnValue;
                    Directory.Delete(targDirToDel, true);
                }
            }
            return 1;
        }
    }
}
