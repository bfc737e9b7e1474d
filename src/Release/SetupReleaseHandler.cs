/*
 * Release handler that copies the release payload from Jaldetia as an "exe" binary into the
 * destination directory.
 */
namespace Jaldetia.Configurator.Release
{
    using Jaldetia.Configurator.DB;
    using Jaldetia.Configurator.BO;
    using Jaldetia.Configurator.FileParsing;
    using Jaldetia.Configurator.Utils;
	using Jaldetia.Configurator.SystemSetting;
    
    /// <summary>
    /// SetupReleaseHandler is responsible for releasing setup.exe
    /// </summary>
	internal class SetupReleaseHandler : BaseReleaseHandler
	{
		public SetupReleaseHandler(Connectron co)
		{
            this._co = co;
			_defaultExt = "zip";
		}

        public override int ApplyRelease(out string message, TdsRelease.ReleaseRow row, string destDirectory)
        {
            message = string.Empty;
            string msg = row.Payload;

            int ret = this.CopyBinaryFromJaldetia(out msg, row.Payload, "exe", destDirectory);
            if (ret == -1)
            {
                message = msg;
                return ret;
            }
            message = msg;
            // Success returns 2 rather than 1 to mark a release that is not general. A failed copy
            // passes -1 and its message through.
            return 2;  // not general release
        }
	}
}
