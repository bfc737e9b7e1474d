/*
 * Sets up a code upgrade from a release row. It copies the row's fields, records the SA connection
 * string as its one prerequisite, and fills an ordered table of eleven steps keyed 0 to 10.
 * BaseUpgrade's CurrentStep and StepCompleted then walk this table by index.
 */
using System.Collections.Generic;
namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// Common upgrade methods and properties
    /// </summary>
    public class CodeUpgrade : BaseUpgrade
    {
        /// <summary>
        /// Main Constructor
        /// </summary>
        /// <param name="r"></param>
        public CodeUpgrade(TdsRelease.ReleaseRow r)
        {
            LoadFromReleaseRow(r);
            LoadPrerequisites();
            LoadInstallSteps();
        }

        private void LoadPrerequisites()
        {
            _prerequisites = new List<Prerequisites>();
            _prerequisites.Add(Prerequisites.SAConnString);
        }

        private void LoadInstallSteps()
        {
            // Keys must run from 0 without gaps, because CurrentStep looks steps up by a counter.
            // After Archive (9) completes, the counter reaches 10 (Done), and StepCompleted keeps
            // it there.
            _upgradeSteps = new Dictionary<int, UpgradeSteps>();
            _upgradeSteps.Add(0, UpgradeSteps.StopIIS);
            _upgradeSteps.Add(1, UpgradeSteps.PerformPreUpgradeServiceTasks);
            _upgradeSteps.Add(2, UpgradeSteps.UpgradeCode);
            _upgradeSteps.Add(3, UpgradeSteps.RunPostUpgradeExecs);
            _upgradeSteps.Add(4, UpgradeSteps.UpdateDB);
            _upgradeSteps.Add(5, UpgradeSteps.ImplementNewCode);
            _upgradeSteps.Add(6, UpgradeSteps.RegisterDlls);
            _upgradeSteps.Add(7, UpgradeSteps.StartIIS);
            _upgradeSteps.Add(8, UpgradeSteps.PerformPostUpgradeServiceTasks);
            _upgradeSteps.Add(9, UpgradeSteps.Archive);
            _upgradeSteps.Add(10, UpgradeSteps.Done);
        }

        #region delegates n events
        //Current Status Event
        public event CurrentStatusHandler CurrentStatus;
        #endregion
    }
}
