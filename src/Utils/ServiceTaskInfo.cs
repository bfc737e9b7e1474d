/*
 * Describes one requested action on a service: the action kind, parsed from a text verb, plus the
 * service name, path and a message for the user interface.
 */
using System;

namespace Jaldetia.Configurator.Utils
{
    public class ServiceTaskInfo
    {
        public enum ServiceActionType
        {
            Start,
            Stop,
            Install,
            Uninstall,
            Restart
        }

        public String GuiMessage = String.Empty;

        public String ServiceName = String.Empty;

        public String ServicePath = String.Empty;

        public ServiceActionType ActionType;

        public ServiceTaskInfo(String action)
        {
            // Matching ignores case, and "remove" selects Uninstall; any other verb leaves
            // ActionType at its default, Start, the first member; a null action throws on
            // ToLowerInvariant.
            switch (action.ToLowerInvariant())
            {
                case "start":
                    ActionType = ServiceActionType.Start;
                    break;
                case "stop":
                    ActionType = ServiceActionType.Stop;
                    break;
                case "restart":
                    ActionType = ServiceActionType.Restart;
                    break;
                case "install":
                    ActionType = ServiceActionType.Install;
                    break;
                case "remove":
                    ActionType = ServiceActionType.Uninstall;
                    break;
            }
        }
    }
}
