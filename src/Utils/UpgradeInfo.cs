/*
 * Reads an upgrade description XML file once, in the constructor, and exposes what it found
 * through properties and a per-directory rule lookup. Loading first counts the optional sections
 * with an XmlDocument. It then walks the file with a single forward-only XmlReader, handing each
 * section's subtree to a matching Process method that fills the fields. Because the reader cannot
 * go back, the sections must appear in the order the loader asks for them. IsValid becomes true
 * only when the whole walk finishes; a missing file leaves it false with Message set, and a parse
 * error escapes the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.BO.CopyRules;

namespace Jaldetia.Configurator.Utils {
/// <summary>
/// Helper class encapsulates upgrade information that is living in the upgrade info XML file.
/// </summary>
public class UpgradeInfo {
    /// <summary>
    /// Element names are compared with ordinal, case-sensitive equality, so the XML must match
    /// these spellings exactly.
    /// </summary>
    private const string NODE_RULECODE = "RuleCode";
    private const string NODE_BUNDLE = "Bundle";
    private const string NODE_DBSCRIPTS = "DBScripts";

    private const string NODE_DBSCRIPT = "DBScript";
    private const string NODE_DIRECTORYINFO = "DirectoryInfo";
    private const string NODE_FILESYSTEM_INFO = "FileSystemInfo";
    private const string NODE_EVERYONE_DIRS = "EveryoneDirectories";

    private const string NODE_FROMVER = "FromVer";
    private const string NODE_SCRIPTNAME = "ScriptName";
    private const string NODE_DIRECTORY = "Directory";
    private const string NODE_NAME = "Name";
    private const string NODE_RULES = "Rules";
    private const string NODE_RULE = "Rule";
    private const string NODE_VERSIONNUMBER = "VersionNumber";
    private const string NODE_MINVERSINO = "MinVersion";
    private const string NODE_DBVERSION = "DBVersion";
    private const string NODE_PREINSTALL_WARNING = "PreInstallWarning";
    private const string NODE_BUNDLE_VERSION = "BundleTypeVersion";
    private const string NODE_ROLLBACK_SCRIPTNAME = "RollBackScriptName";
    private const string NODE_DBTRANSACTION_WRAP = "TransactionWrap";
    private const string NODE_INSTALLDATA = "InstallData";
    private const string NODE_DBSCRIPT_GUI_MESSAGE = "GUIMessage";
    private const string NODE_POSTUPGRADE_EXECS = "PostUGExecs";
    private const string NODE_POSTUPGRADE_EXEC = "Exec";
    private const string NODE_POSTUPGRADE_EXEC_ARGS = "Args";
    private const string NODE_POSTUPGRADE_EXEC_NAME = "ExecName";
    private const string NODE_POSTUPGRADE_EXEC_GUI_MESSAGE = "GUIMessage";

    private const string NODE_POSTINSTALL_SERVICE_TASKS = "PostInstallServiceTasks";
    private const string NODE_POSTUPGRADE_SERVICE_TASKS = "PostUGServiceTasks";
    private const string NODE_PREUPGRADE_SERVICE_TASKS = "PreUGServiceTasks";
    private const string NODE_SERVICE_TASK = "ServiceTask";
    private const string NODE_SERVICE_NAME = "ServiceName";
    private const string NODE_SERVICE_TASK_NAME = "TaskName";
    private const string NODE_SERVICE_PATH = "ServicePath";

    private const string NODE_TOP_LEVEL_DIRS = "TopLevelDirectories";

    public enum ServiceTaskTimingTypes { BeforeUpgrade, AfterUpgrade, AfterInstall }

    /// <summary>
    /// The Bundle values stay zero when their element is absent from the Bundle section.
    /// </summary>
    private decimal _bundleTypeVersion;

    private decimal _codeVersion;
    private decimal _dbVersion;
    /// <summary>
    /// Keyed by the text of each DirectoryInfo Name element; each value holds that directory's
    /// parsed rules in document order.
    /// </summary>
    private IDictionary<string, ICollection<RuleBase>> _allRules;
    private IDictionary<decimal, string> _dbFromScripts;
    /// <summary>
    /// ProcessScriptsInfo replaces this list; the initializer keeps the property non-null when the
    /// file is missing and that method never runs.
    /// </summary>
    private IList<KeyValuePair<decimal, string>> _dbScriptList = new List<KeyValuePair<decimal, string>>();

    private IDictionary<string, string> _delRules;
    /// <summary>
    /// Stays null unless InstallData contains a DBScripts element; each pair is a script name and
    /// its GUI message.
    /// </summary>
    private IList<KeyValuePair<string, string>> _installDBScriptList;

    private bool _isValid;
    private string _message;
    private decimal _minVersion;

    /// <summary>
    /// Each of the three service task lists stays null when its section is absent, because the list
    /// is only created inside its Process method.
    /// </summary>
    private IList<ServiceTaskInfo> _postInstallServiceTaskList;
    private IList<ServiceTaskInfo> _postUGServiceTaskList;
    /// <summary>
    /// Created whenever loading reaches PostUGExecs, and empty if that element has no Exec
    /// children.
    /// </summary>
    private IList<PostUGExeFileInfo> _postUpgradeExecList;
    private string _preInstallWarning;
    private IList<ServiceTaskInfo> _preUGServiceTaskList;
    private DBUpdateStepper _scriptStepper;

    /// <summary>
    /// Never null: these lists are filled in place rather than replaced, and stay empty when
    /// FileSystemInfo is absent or the file is missing.
    /// </summary>
    private readonly List<string> _topLevelDirectoryList = new List<string>();
    private readonly List<string> _everyoneDirectoryList = new List<string>();

    /// <summary>
    /// All parsing happens here, so an XmlException or a number format error from the file reaches
    /// the caller.
    /// </summary>
    public UpgradeInfo(string upgradeXML) {
      LoadFromXMLFile(upgradeXML);
    }

    public IList<KeyValuePair<string, string>> InstallDBScripts {
      get { return _installDBScriptList; }
    }

    public IList<PostUGExeFileInfo> PostUpgradeExecList {
      get { return _postUpgradeExecList; }
    }

    public IList<ServiceTaskInfo> PostInstallServiceTaskList {
      get { return _postInstallServiceTaskList; }
    }

    public IList<ServiceTaskInfo> PreUGServiceTaskList {
      get { return _preUGServiceTaskList; }
    }

    public IList<ServiceTaskInfo> PostUGServiceTaskList {
      get { return _postUGServiceTaskList; }
    }

    public IList<string> TopLevelDirectoryList {
      get { return _topLevelDirectoryList; }
    }

    public IList<string> EveryoneDirectoryList {
      get { return _everyoneDirectoryList; }
    }

    public decimal BundleTypeVersion {
      get { return _bundleTypeVersion; }
      set { _bundleTypeVersion = value; }
    }

    public string PreInstallWarning {
      get { return _preInstallWarning; }
      set { _preInstallWarning = value; }
    }

    /// <summary>
    /// True only when LoadFromXMLFile ran to its end without returning early or throwing.
    /// </summary>
    public bool IsValid {
      get { return _isValid; }
      set { _isValid = value; }
    }

    /// <summary>
    /// Set only when the file is missing; after a successful load it stays null unless a caller
    /// assigns it.
    /// </summary>
    public string Message {
      get { return _message; }
      set { _message = value; }
    }

    public decimal CodeVersion {
      get { return _codeVersion; }
      set { _codeVersion = value; }
    }

    public decimal MinVersion {
      get { return _minVersion; }
      set { _minVersion = value; }
    }

    public decimal DBVersion {
      get { return _dbVersion; }
      set { _dbVersion = value; }
    }

    /// <summary>
    /// Null when the file was missing; otherwise it holds one DBUpdateScript per accepted DBScript
    /// entry.
    /// </summary>
    public DBUpdateStepper Stepper {
      get { return _scriptStepper; }
    }


    /// <summary>
    /// Pairs of from-version and script name in file order; duplicate versions are kept.
    /// </summary>
    public IList<KeyValuePair<decimal, string>> DBScriptList {
      get { return _dbScriptList; }
    }

    /// <summary>
    /// The key lookup uses the default case-sensitive string comparer; an empty rule table gives
    /// false.
    /// </summary>
    public bool HasRule(string dirName) {
      if (_allRules != null && _allRules.Count > 0 &&
          _allRules.ContainsKey(dirName)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns null rather than an empty collection for a directory with no DirectoryInfo entry, so
    /// callers must check HasRule or test for null.
    /// </summary>
    public ICollection<RuleBase> GetRules(string dirName) {
      if (!HasRule(dirName)) {
        return null;
      }
      return _allRules[dirName];
    }

    #region XML Processing methods

    private void LoadFromXMLFile(string upgradeXML) {
      // Reset before anything else, so a missing file or an exception leaves the object invalid
      // with empty rule tables rather than null ones.
      _isValid = false;
      //	Defensive code to not load if the file doesn't exist
      _delRules = new Dictionary<string, string>();
      _allRules = new Dictionary<string, ICollection<RuleBase>>();

      if (!System.IO.File.Exists(upgradeXML)) {
        _message = "Could not find xml updrade info file.";
        return;
      }

      //	Using XMLReader to ignore all the comments and prohibit
      //   Any DTD from processing
      XmlReaderSettings settings = new XmlReaderSettings();
      settings.IgnoreWhitespace = true;
      settings.IgnoreComments = true;
      settings.IgnoreProcessingInstructions = true;
      settings.ProhibitDtd = true;

      // The DOM copy is used only to count the optional sections anywhere in the file; clearing
      // XmlResolver stops it from fetching external resources.
      XmlDocument d = new XmlDocument();
      d.XmlResolver = null;
      d.Load(upgradeXML);

      XmlNodeList fileSystemInfo = d.GetElementsByTagName(NODE_FILESYSTEM_INFO);
      XmlNodeList preUGServiceList = d.GetElementsByTagName(NODE_PREUPGRADE_SERVICE_TASKS);
      XmlNodeList postUGServiceList = d.GetElementsByTagName(NODE_POSTUPGRADE_SERVICE_TASKS);
      XmlNodeList postInstallServiceList = d.GetElementsByTagName(NODE_POSTINSTALL_SERVICE_TASKS);

      // The real reading is one forward pass, so a section placed before one that was already read
      // is never found.
      XmlReader r = XmlReader.Create(upgradeXML, settings);
      // ReadToDescendant finds Bundle at any depth, and the ReadToNextSibling calls that follow
      // look for each later section as a following sibling of the current one.
      r.ReadToDescendant(NODE_BUNDLE, "");
      ProcessBundleInfo(r.ReadSubtree());
      r.ReadToNextSibling(NODE_DBSCRIPTS);
      ProcessScriptsInfo(r.ReadSubtree());

      // DirectoryInfo is searched for with ReadToFollowing after the FileSystemInfo subtree, so
      // directory rules load only when FileSystemInfo exists.
      if (fileSystemInfo.Count > 0) {
        r.ReadToNextSibling(NODE_FILESYSTEM_INFO);
        ProcessFilesystemInfo(r.ReadSubtree());
        r.ReadToFollowing(NODE_DIRECTORYINFO);
        ProcessDirectoryInfo(r.ReadSubtree());
      }

      // The DOM counts guard these optional sections, so ReadSubtree is not called after a failed
      // sibling search; ReadSubtree needs the reader to sit on an element.
      if (preUGServiceList.Count > 0) {
        r.ReadToNextSibling(NODE_PREUPGRADE_SERVICE_TASKS);
        ProcessPreUGService(r.ReadSubtree());
      }
      if (postUGServiceList.Count > 0) {
        r.ReadToNextSibling(NODE_POSTUPGRADE_SERVICE_TASKS);
        ProcessPostUGService(r.ReadSubtree());
      }
      if (postInstallServiceList.Count > 0) {
        r.ReadToNextSibling(NODE_POSTINSTALL_SERVICE_TASKS);
        ProcessPostInstallService(r.ReadSubtree());
      }

      // PostUGExecs and InstallData have no such guard, so the file is expected to contain both of
      // them.
      r.ReadToNextSibling(NODE_POSTUPGRADE_EXECS);
      ProcessPostUpgradeExecs(r.ReadSubtree());

      //	The install data node holds the DB install scripts
      r.ReadToNextSibling(NODE_INSTALLDATA);
      ProcessInstallData(r.ReadSubtree());

      r.Close();

      _isValid = true;
    }


    /// <summary>
    /// TopLevelDirectories is looked for among the descendants first, then EveryoneDirectories
    /// anywhere later in the same FileSystemInfo subtree.
    /// </summary>
    private void ProcessFilesystemInfo(XmlReader r) {
      r.ReadToDescendant(NODE_TOP_LEVEL_DIRS);
      ProcessTopLevelDirs(r.ReadSubtree());

      r.ReadToFollowing(NODE_EVERYONE_DIRS);
      ProcessEveryoneDirs(r.ReadSubtree());
    }

    /// <summary>
    /// Every text node in the subtree becomes one entry, whatever child element holds it; for
    /// example, two children with the texts a and b add a and then b.
    /// </summary>
    private void ProcessTopLevelDirs(XmlReader r) {
      while (r.Read()) {
        if (r.NodeType == XmlNodeType.Text) {
          string name = r.Value;
          _topLevelDirectoryList.Add(name);
        }
      }
    }

    /// <summary>
    /// Collects text the same way as ProcessTopLevelDirs, and duplicate names are kept.
    /// </summary>
    private void ProcessEveryoneDirs(XmlReader r) {
      while (r.Read()) {
        if (r.NodeType == XmlNodeType.Text) {
          string dirName = r.Value;
          _everyoneDirectoryList.Add(dirName);
        }
      }
    }

    /// <summary>
    /// Each call starts fresh script collections, so the stepper and DBScriptList reflect only this
    /// DBScripts section.
    /// </summary>
    private void ProcessScriptsInfo(XmlReader r) {
      _dbFromScripts = new Dictionary<decimal, string>();
      _scriptStepper = new DBUpdateStepper();
      _dbScriptList = new List<KeyValuePair<decimal, string>>();

      //	Process each <DBScripts><DBScript> node
      while (r.Read()) {
        if (r.Name.Equals(NODE_DBSCRIPT)) {
          ProcessScript(r.ReadSubtree());
        }
      }
    }

    /// <summary>
    /// After locating FromVer, children are read by position, not by name: the next element is
    /// taken as the target version and the one after it as the script name. RollBackScriptName and
    /// TransactionWrap are optional and are only recognized in that order.
    /// </summary>
    private void ProcessScript(XmlReader r) {
      decimal minScriptVersion = new decimal(-1);
      string dbScriptName = string.Empty;
      decimal toVer = new decimal(-1);

      //	Lets default to true, only using this to undo the default transaction wrapping
      bool isUseTransaction = true;

      KeyValuePair<decimal, string> pair;

      DBUpdateScript script = null;
      string rollBackScriptName = string.Empty;
      //	this element has to exist or there is no script!
      r.ReadToFollowing(NODE_FROMVER);
      // ReadElementContentAsDecimal parses the content and leaves the reader on the next sibling,
      // which is what makes the positional reads work; non-numeric text throws.
      minScriptVersion = r.ReadElementContentAsDecimal();
      toVer = r.ReadElementContentAsDecimal();
      dbScriptName = r.ReadElementContentAsString();

      if (r.Name.Equals(NODE_ROLLBACK_SCRIPTNAME)) {
        rollBackScriptName = r.ReadElementContentAsString();
      }

      if (r.Name.Equals(NODE_DBTRANSACTION_WRAP)) {
        string temp = r.ReadElementContentAsString();
        // Only a case-insensitive "false" turns wrapping off, so "False" disables it while "no" or
        // "0" keep the default.
        if (!string.IsNullOrEmpty(temp) && temp.ToLowerInvariant().Equals("false")) {
          isUseTransaction = false;
        }
      }

      // Entries with a from-version of zero or less, or with no script name, are dropped silently;
      // for example, FromVer 0 adds nothing to either collection.
      if (minScriptVersion > 0 && !string.IsNullOrEmpty(dbScriptName)) {
        //	Build the convenience List, easy to find by DBVersion or ScriptName
        pair = new KeyValuePair<decimal, string>(minScriptVersion, dbScriptName);
        _dbScriptList.Add(pair);

        script = new DBUpdateScript(minScriptVersion, toVer, dbScriptName, rollBackScriptName);
        if (!isUseTransaction) {
          script.TransactionWrap = false;
        }
        _scriptStepper.Add(script);
      }
    }

    /// <summary>
    /// Only DBScripts elements inside InstallData are used; other children are passed over.
    /// </summary>
    private void ProcessInstallData(XmlReader r) {
      while (r.Read()) {
        if (r.Name.Equals(NODE_DBSCRIPTS)) {
          ProcessInstallDBScripts(r.ReadSubtree());
        }
      }
    }

    private void ProcessInstallDBScripts(XmlReader r) {
      // A new list is created for each DBScripts element, so if InstallData holds several, only
      // the last one's scripts remain.
      _installDBScriptList = new List<KeyValuePair<string, string>>();
      while (r.Read()) {
        if (r.Name.Equals(NODE_DBSCRIPT) && r.NodeType == XmlNodeType.Element) {
          ProcessInstallScript(r.ReadSubtree());
        }
      }
    }

    /// <summary>
    /// Reading stops at GUIMessage, so ScriptName must come before it; a script that lists
    /// GUIMessage first keeps an empty name and is skipped. The GUIMessage check runs in the same
    /// pass as ScriptName, so a GUIMessage that directly follows is seen before the loop's Read
    /// steps into it.
    /// </summary>
    private void ProcessInstallScript(XmlReader r) {
      string name = string.Empty;
      string guiMessage = string.Empty;
      while (r.Read()) {
        if (r.NodeType == XmlNodeType.Element) {
          if (r.Name == NODE_SCRIPTNAME)
            name = r.ReadElementContentAsString();

          if (r.Name == NODE_DBSCRIPT_GUI_MESSAGE) {
            guiMessage = r.ReadElementContentAsString();
            break;
          }
        }
      }

      // Scripts without a name are dropped, while a missing message becomes an empty string.
      if (!string.IsNullOrEmpty(name)) {
        KeyValuePair<string, string> nvPair = new KeyValuePair<string, string>(name, guiMessage);
        _installDBScriptList.Add(nvPair);
      }
    }

    /// <summary>
    /// The three service sections share ProcessTaskList and differ only in which list they create
    /// and fill.
    /// </summary>
    private void ProcessPostInstallService(XmlReader reader) {
      _postInstallServiceTaskList = new List<ServiceTaskInfo>();
      while (reader.Read()) {
        if (reader.Name.Equals(NODE_SERVICE_TASK) && reader.NodeType == XmlNodeType.Element) {
          ProcessTaskList(reader.ReadSubtree(), _postInstallServiceTaskList);
        }
      }
    }

    private void ProcessPostUGService(XmlReader reader) {
      _postUGServiceTaskList = new List<ServiceTaskInfo>();
      while (reader.Read()) {
        if (reader.Name.Equals(NODE_SERVICE_TASK) && reader.NodeType == XmlNodeType.Element) {
          ProcessTaskList(reader.ReadSubtree(), _postUGServiceTaskList);
        }
      }
    }

    private void ProcessPreUGService(XmlReader reader) {
      _preUGServiceTaskList = new List<ServiceTaskInfo>();
      while (reader.Read()) {
        if (reader.Name.Equals(NODE_SERVICE_TASK) && reader.NodeType == XmlNodeType.Element) {
          ProcessTaskList(reader.ReadSubtree(), _preUGServiceTaskList);
        }
      }
    }

    /// <summary>
    /// Children are matched in one pass in the order ServiceName, TaskName, ServicePath,
    /// GUIMessage. After each read the reader already sits on the next sibling, so an element that
    /// directly follows one later in that order is stepped over by the loop's Read. For example, a
    /// ServiceName placed right after TaskName is lost.
    /// </summary>
    private void ProcessTaskList(XmlReader r, IList<ServiceTaskInfo> taskList) {
      string servicename = string.Empty;
      string taskname = string.Empty;
      string servicepath = string.Empty;
      string guiMessage = string.Empty;

      while (r.Read()) {
        if (r.NodeType == XmlNodeType.Element) {
          if (r.Name == NODE_SERVICE_NAME)
            servicename = r.ReadElementContentAsString();
          if (r.Name == NODE_SERVICE_TASK_NAME)
            taskname = r.ReadElementContentAsString();
          if (r.Name == NODE_SERVICE_PATH)
            servicepath = r.ReadElementContentAsString();
          if (r.Name == NODE_DBSCRIPT_GUI_MESSAGE)
            guiMessage = r.ReadElementContentAsString();
        }
      }

      // A task is added even when every field is empty; values that are not found stay empty
      // strings.
      ServiceTaskInfo task = new ServiceTaskInfo(taskname);
      task.GuiMessage = guiMessage;
      task.ServicePath = servicepath;
      task.ServiceName = servicename;
      taskList.Add(task);
    }

    private void ProcessPostUpgradeExecs(XmlReader r) {
      _postUpgradeExecList = new List<PostUGExeFileInfo>();
      while (r.Read()) {
        if (r.Name.Equals(NODE_POSTUPGRADE_EXEC) && r.NodeType == XmlNodeType.Element) {
          ProcessPostExecScript(r.ReadSubtree());
        }
      }
    }

    /// <summary>
    /// Same pattern as ProcessInstallScript: GUIMessage ends the scan, so ExecName and Args must
    /// come before it. Fields that are not found keep their empty defaults, and the entry is always
    /// added.
    /// </summary>
    private void ProcessPostExecScript(XmlReader r) {
      PostUGExeFileInfo fi = new PostUGExeFileInfo();
      while (r.Read()) {
        if (r.NodeType == XmlNodeType.Element) {
          if (r.Name == NODE_POSTUPGRADE_EXEC_NAME)
            fi.Exe = r.ReadElementContentAsString();
          if (r.Name == NODE_POSTUPGRADE_EXEC_ARGS) {
            fi.Args = r.ReadElementContentAsString();
          }
          if (r.Name == NODE_POSTUPGRADE_EXEC_GUI_MESSAGE) {
            fi.GuiMessage = r.ReadElementContentAsString();
            break;
          }
        }
      }

      _postUpgradeExecList.Add(fi);
    }


    /// <summary>
    /// Each Name element supplies a dictionary key, and the element right after it is parsed for
    /// Rule entries. Dictionary.Add throws ArgumentException when two DirectoryInfo entries share a
    /// name.
    /// </summary>
    private void ProcessDirectoryInfo(XmlReader r) {
      string dirName = string.Empty;
      while (r.ReadToFollowing(NODE_NAME)) {
        dirName = r.ReadElementContentAsString();
        _allRules.Add(dirName, ProcessRulesInfo(r.ReadSubtree(), dirName));
      }
    }

    /// <summary>
    /// dirName is passed through so each built rule records the directory it belongs to.
    /// </summary>
    private ICollection<RuleBase> ProcessRulesInfo(XmlReader r, string dirName) {
      ICollection<RuleBase> ruleBaseCol = new List<RuleBase>();

      while (r.ReadToFollowing(NODE_RULE)) {
        ruleBaseCol.Add(ProcessRule(r.ReadSubtree(), dirName));
      }

      return ruleBaseCol;
    }

    /// <summary>
    /// Reads the rule's children as siblings, starting at RuleCode, until the closing tag. Each
    /// ReadElementContentAsString returns the text and also advances to the next sibling, so the
    /// loop needs no separate Read. Unrecognized element names are consumed and ignored.
    /// </summary>
    private RuleBase ProcessRule(XmlReader r, string dirName) {
      RuleBase oRule = null;

      string sRuleCode = string.Empty;
      string sDupLocation = string.Empty;

      string sOverwrite = string.Empty;
      string sRenameFormat = string.Empty;
      string sDestination = string.Empty;
      string sFileName = string.Empty;
      string sFilePattern = string.Empty;

      string sNodeName = string.Empty;
      string sNodeValue = string.Empty;

      r.ReadToFollowing(NODE_RULECODE);

      while (r != null && r.NodeType != XmlNodeType.EndElement && !r.EOF) {
        sNodeName = r.Name;
        sNodeValue = r.ReadElementContentAsString();

        switch (sNodeName) {
          case NODE_RULECODE:
            sRuleCode = sNodeValue;
            break;
          case "DupLocation":
            sDupLocation = sNodeValue;
            break;
          case "Overwrite":
            sOverwrite = sNodeValue;
            break;
          case "RenameFormat":
            sRenameFormat = sNodeValue;
            break;
          case "Destination":
            sDestination = sNodeValue;
            break;
          case "FileName":
            sFileName = sNodeValue;
            break;
          case "FilePattern":
            sFilePattern = sNodeValue;
            break;
        }
      }

      // The rule code picks the concrete rule type, and the casts below rely on the factory
      // returning the matching subclass for each code.
      oRule = RuleBase.RuleFactory(sRuleCode);
      oRule.DirectoryName = dirName;

      //	Only setting the known values to the object
      if (oRule.RuleCode.Equals("ReTarget")) {
        if (!string.IsNullOrEmpty(sDestination))
          ((ReTarget)oRule).Destination = sDestination;
        if (!string.IsNullOrEmpty(sOverwrite))
          oRule.SOverwrite = sOverwrite;
      }

      if (oRule.RuleCode.Equals("DupTarget")) {
        if (!string.IsNullOrEmpty(sDupLocation))
          ((DupTarget)oRule).DupLocation = sDupLocation;
        if (!string.IsNullOrEmpty(sRenameFormat))
          ((DupTarget)oRule).RenameFormat = sRenameFormat;
        if (!string.IsNullOrEmpty(sOverwrite))
          oRule.SOverwrite = sOverwrite;
      }

      if (oRule.RuleCode.Equals("RenameFile")) {
        if (!string.IsNullOrEmpty(sFileName))
          ((RenameFile)oRule).FileName = sFileName;
        if (!string.IsNullOrEmpty(sRenameFormat))
          ((RenameFile)oRule).RenameFormat = sRenameFormat;
      }

      if (oRule.RuleCode.Equals("NarrowScopeCopy")) {
        if (!string.IsNullOrEmpty(sOverwrite))
          oRule.SOverwrite = sOverwrite;
        if (!string.IsNullOrEmpty(sFilePattern))
          ((NarrowScopeCopy)oRule).FilePattern = sFilePattern;
      }
      return oRule;
    }

    #region

    /// <summary>
    /// The subtree reader starts before Bundle, so the default branch first steps onto Bundle and
    /// then into its children. Known elements are read and advance the reader themselves, while
    /// anything else moves one node at a time. The loop ends at the first end tag it lands on, so
    /// known elements that follow an unrecognized child with content are not read.
    /// </summary>
    private void ProcessBundleInfo(XmlReader r) {
      while (r != null && r.NodeType != XmlNodeType.EndElement && !r.EOF) {
        switch (r.Name) {
          case NODE_PREINSTALL_WARNING:
            _preInstallWarning = r.ReadElementContentAsString();
            break;
          case NODE_BUNDLE_VERSION:
            _bundleTypeVersion = r.ReadElementContentAsDecimal();
            break;
          case NODE_VERSIONNUMBER:
            _codeVersion = r.ReadElementContentAsDecimal();
            break;
          case NODE_MINVERSINO:
            _minVersion = r.ReadElementContentAsDecimal();
            break;
          case NODE_DBVERSION:
            _dbVersion = r.ReadElementContentAsDecimal();
            break;
          default:
            r.Read();
            break;
        }
      }
    }

    #endregion

    #endregion
  }
}
