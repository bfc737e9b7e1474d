using System;
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.Controllers
{
    /// <summary>
    /// The import controller's view of the settings import form.
    /// </summary>
    public interface IImportSettings
    {
        string OldJaldetiaRoot { get; }
        JaldetiaInstance NInstance { get; }
        bool HarvestSettings { get; }
        bool CopyFiles { get; }
        bool Overwrite { get; }
        bool ReadyToWork { set; }
        bool ProcessRunning { set; }
        string Message { set; }
        string ErrorMessage { set; }

        event EventHandler Load;
        event EventHandler ImportSettings;
        event EventHandler OldJaldetiaRootSelected;
    }
}
