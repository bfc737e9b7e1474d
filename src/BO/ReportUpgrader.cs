using System.IO.Compression;
namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// Class created to do Report Upgrade
    /// </summary>
    public class ReportUpgrader : Upgrader
    {
        public ReportUpgrader() :
            base()
        {
        }
    }
}
