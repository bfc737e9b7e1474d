/*
 * Holds one program to run, with its arguments and display message, all defaulting to empty.
 */
namespace Jaldetia.Configurator.Utils {
public class PostUGExeFileInfo {
    public string Exe = string.Empty;
    public string Args = string.Empty;
    public string GuiMessage = string.Empty;
  }
}
