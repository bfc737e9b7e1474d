/*
 * Picks, one at a time, the database upgrade scripts to run between two versions, and switches to
 * rolling back when a script seems to have failed. Scripts are added in order and looked up by
 * position. Initialize sets the start and target versions. The caller then calls GetNext with the
 * version the database reports, runs the returned script, and repeats until null comes back or
 * AllDone is set. Each GetNext compares the reported version with the version the last script
 * should have reached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.Utils
{
    /// <summary>
    /// Class DBUpdateStepper
    /// </summary>
	public class DBUpdateStepper
	{
        //log4net Logger
        protected static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keyed by insertion position 0, 1, 2 and so on, so the keys match the indices GetNext
        /// walks.
        /// </summary>
        Dictionary<int, DBUpdateScript> _allScripts;
        int _currentStep;
        int _nextStep;
        int _nextStepRollback;
        int _lastStep;
        decimal _currentVersion;
        decimal _startVersion;
        decimal _targetVersion;
        bool _rollingBack;
        /// <summary>
        /// The version the database should report on the next GetNext: first the start version,
        /// then the ToVersion of each forward script or the FromVersion of each rollback script.
        /// </summary>
        decimal _expectedNextVersion;
        DBUpdateScript _lastScript;
        bool allDone = false;
        bool allDoneRollback = false;
        int _currentStepRollback;
		
        /// <summary>
        /// Gets or sets the all done.
        /// </summary>
        /// <value>The all done.</value>
        public bool AllDone
        {
            get { return allDone; }
            set { allDone = value; }
        }

        public bool RollingBack
        {
            get { return _rollingBack; }
        }

        public decimal StartVersion
        {
            get { return _startVersion; }
            set { _startVersion = value; }
        }

        public decimal TargetVersion
        {
            get { return _targetVersion; }
            set { _targetVersion = value; }
        }
		
        /// <summary>
        /// Initializes a new instance of the <see cref="DBUpdateStepper"/> class.
        /// </summary>
        /// <returns></returns>
		public DBUpdateStepper()
		{
            _allScripts = new Dictionary<int, DBUpdateScript>();
            _currentStep = 0;
            _nextStep = 0;
            _lastStep = 0;
            _currentStepRollback = -1;
            _nextStepRollback = -1;
            allDone = false;
            allDoneRollback = false;
            _currentVersion = -1;
            _startVersion = -1;
            _targetVersion = -1;
            _expectedNextVersion = -1;
		}

        /// <summary>
        /// Adds the specified script.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <returns></returns>
        public void Add(DBUpdateScript script)
        {
            int key = _allScripts.Count;
            _allScripts.Add(key, script);
        }		
		
        /// <summary>
        /// Sets the start and target versions and resets the steps.
        /// </summary>
        /// <returns></returns>
        public void Initialize(decimal fromVer, decimal toVer)
        {
            // Only the versions and step positions are reset; the rollback flag, AllDone and the
            // last script stay as they were.
            this._startVersion = fromVer;
            this._targetVersion = toVer;
            this._expectedNextVersion = fromVer;
            _currentStep = 0;
            _nextStep = 0;
        }

        /// <summary>
        /// Gets the next.
        /// </summary>
        /// <param name="currentVer">The current ver.</param>
        /// <returns></returns>
		public DBUpdateScript GetNext(decimal currentVer)
		{
            string _tempLog = string.Empty;
            _currentVersion = currentVer;
            Log.InfoFormat("Getting next script for ver: {0}: current step: {1}", currentVer, _nextStep);
            // Versions are decimals, so 4.3 and 4.30 compare equal.
            if (currentVer != _expectedNextVersion)
            {
                // start rollback...
                // Before the first script there is no last script, and the rollback starts at once.
                if (_lastScript == null || !_lastScript.ScriptName.Equals("Patches\\4.30.sql"))
                {
                    // After Patches\4.30.sql, a version mismatch is accepted and the forward
                    // search simply continues from the reported version.
                    _tempLog = string.Format("Possible script failure.  Expected to be at version: {0}, but I seem to be at ver {1}", _expectedNextVersion, currentVer);
                    Log.Error(_tempLog);
                    Log.ErrorFormat("Rollback? {0} Last Script: {1}, Last RB Script: {2}"
                        , _rollingBack
                        , _lastScript == null ? null : _lastScript.ScriptName
                        , _lastScript == null ? null : _lastScript.RollbackScriptName);
                    // A mismatch while already rolling back means a rollback script failed, so the
                    // stepper gives up.
                    if (_rollingBack)
                    {
                        Log.Error("Failed rollback.");
                        this.allDone = true;
                        return null;
                    }
                    Log.Error("Reversing direction.  Start rollback.");
                    _rollingBack = true;
                    // Forward steps leave _nextStep one past the script just run, so stepping back
                    // makes the rollback search start at that script.
                    _nextStep--;
                }
            }
            DBUpdateScript _aScript = null;
            if (_rollingBack)
            {
                // Worked case: script 0 goes from 4.1 to 4.2 and has a rollback script, script 1
                // goes from 4.2 to 4.3, and the start is 4.1. Scripts 0 and 1 are returned. If the
                // database still reports 4.2, rollback starts at index 1, skips it because its
                // ToVersion is 4.3, and returns script 0 for its rollback. The next call reports
                // 4.1, the start version, and the run ends here.
                if (currentVer == this.StartVersion)
                {
                    Log.Info("Back to original version.");
                    this.allDone = true;
                    return null;
                }

                if (this._nextStep < 0)
                {
                    Log.Info("Out of rollback scripts.");
                    this.allDone = true;
                    return null;
                }

                // Walks backwards for a script that ended at the current version and has a
                // rollback script; scripts without one are passed over.
                for (int i = _nextStep; i >= 0; i--)
                {
                    _aScript = _allScripts[i];
                    if ((_aScript.ToVersion == currentVer)
                        && !string.IsNullOrEmpty(_aScript.RollbackScriptName) )
                    {
                        Log.InfoFormat("Found match rb script: {0}: current step: {1}", _aScript.RollbackScriptName, i);
                        _currentStep = i;
                        _lastStep = _currentStep;
                        _nextStep = i - 1;
                        _lastScript = _aScript;
                        _expectedNextVersion = _aScript.FromVersion;
                        return _aScript;
                    }
                }
            }
            else
            {
                if (this._nextStep >= this._allScripts.Count)
                {
                    Log.Info("Out of scripts.");
                    this.allDone = true;
                    return null;
                }


                // Takes the first remaining script that starts at the current version, so scripts
                // whose FromVersion never comes up are skipped. TargetVersion plays no part in the
                // choice.
                for (int i = _nextStep; i < this._allScripts.Count; i++)
                {
                    _aScript = this._allScripts[i];
                    if (_aScript.FromVersion == currentVer)
                    {
                        Log.InfoFormat("Found match script: {0}: current step: {1}", _aScript.ScriptName, i);
                        _lastStep = _currentStep;
                        _currentStep = i;
                        _nextStep = i + 1;
                        _lastScript = _aScript;
                        _expectedNextVersion = _aScript.ToVersion;
                        return _aScript;
                    }
                }
            }
            // Found nothing to run: the stepper is finished.
            this.allDone = true;
            return null;
		}
		
        /// <summary>
        /// Gets the script count.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns></returns>
        public int GetScriptCount(decimal from, decimal to, bool forward)
        {
            return 4;
        }
	}
}
