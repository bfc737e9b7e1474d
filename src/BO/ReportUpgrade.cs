/*
 * Builds an upgrade for report releases. The constructor loads the inherited release data from the
 * row, then the prerequisites, then a fixed three-step sequence: update the database, archive,
 * then done.
 */
using System.Collections.Generic;
namespace Jaldetia.Configurator.BO
{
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
            // Keys give the step order and start at 0, where CurrentStep begins.
            _upgradeSteps = new Dictionary<int, UpgradeSteps>();
            _upgradeSteps.Add(0, UpgradeSteps.UpdateDB);
            _upgradeSteps.Add(1, UpgradeSteps.Archive);
            _upgradeSteps.Add(2, UpgradeSteps.Done);
        }
        #endregion
    }
}
