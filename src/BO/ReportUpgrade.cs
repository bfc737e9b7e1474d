using System.Collections.Generic;
namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// Report releases run only the database update, archive and done steps; there are no
    /// prerequisites.
    /// </summary>
    public class ReportUpgrade : BaseUpgrade
    {
        public ReportUpgrade(TdsRelease.ReleaseRow r)
        {
            LoadFromReleaseRow(r);
            LoadPrerequisites();
            LoadInstallSteps();
        }

        #region Worker Methods
        
        private void LoadPrerequisites()
        {            
        }
        private void LoadInstallSteps()
        {
            // Keys give the step order; starting at 5 lines these steps up with the numbering of
            // the other upgrade types.
            _upgradeSteps = new Dictionary<int, UpgradeSteps>();
            _upgradeSteps.Add(5, UpgradeSteps.UpdateDB);
            _upgradeSteps.Add(6, UpgradeSteps.Archive);
            _upgradeSteps.Add(7, UpgradeSteps.Done);
        }
        #endregion
    }
}
