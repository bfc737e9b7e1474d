namespace Jaldetia.Configurator.Utils
{
    using Microsoft.Win32;

    /// <summary>
    /// Writes values under the configurator's key in the current user's registry.
    /// </summary>
    public class RegistryUtility
    {
        private const string PROGRAM_KEY = @"Software\Jaldetia\Configurator";

        public void Write(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PROGRAM_KEY))
            {
                key.SetValue(name, value);
            }
        }
    }
}
