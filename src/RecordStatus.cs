namespace Jaldetia.Configurator
{
    /// <summary>
    /// The int results the script runners, processes and release handlers return.
    /// </summary>
    public static class RecordStatus
    {
        public const int Success = 1;
        public const int Error = -1;
    }
}
