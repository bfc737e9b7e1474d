using System;
using System.Net;
using Jaldetia.Configurator.Utils;
using System.IO;
using log4net;
using Jaldetia.Configurator.DB;
using System.IO.Compression;

namespace Jaldetia.Configurator.Release
{
    public class BaseReleaseHandler
    {
        #region constants
        /// <summary>
        /// Return codes for handlers. SourceReleaseHandler returns 2 on success rather than
        /// SUCCESS.
        /// </summary>
        protected const int ERR = -1;
        protected const int SUCCESS = 1;
        #endregion

        #region declarations
        protected string _defaultExt = string.Empty;
        protected string _updateDirectory;
        protected Connectron _co = null;
        #endregion

        #region Constructors
        public BaseReleaseHandler()
        {
        }
        #endregion

        /// <summary>
        /// The base handler always fails, so every release type must override this.
        /// </summary>
        public virtual int ApplyRelease(out string message, TdsRelease.ReleaseRow row, string destDirectory)
        {
            message = "Handler not found; base class returned.";
            return ERR;
        }

        /// <summary>
        /// Copies a file from the jaldetia source FTP server to a userdefined extension
        /// </summary>
        /// <param name="message">Error message buffer upon error condition</param>
        /// <param name="url">The source URL where the binary resides</param>
        ///newExt is the change to the extension of the binary. 
        ///M3DEMOFRONT.exe would become a .zip
        /// <returns>Full path to file copied</returns>
        protected internal int CopyBinaryFromJaldetia(out string message, string url, string newExt, string destDirectory)
        {
            // A null or empty newExt falls back to _defaultExt. The destination directory is
            // created if missing.
            _updateDirectory = destDirectory;
            message = string.Empty;
            int retCode = ERR;

            // Make sure the new extension has been passed in....
            if (String.IsNullOrEmpty(newExt))
                newExt = _defaultExt;

            // Make sure that the required directories exist....
            if (!Directory.Exists(_updateDirectory))
                Directory.CreateDirectory(_updateDirectory);

            if (!Directory.Exists(_updateDirectory))
            {
                message = string.Format("Could not create destination directory for download file :{0}", _updateDirectory);
                return ERR;
            }

            // Create the Full Path to the new file...
            // Note that we are copying the Released Payload. 
            //    The Released Payload is stored as an absolute path in the database. It should be the entire FTP Path.
            //    Retrieve the latest Payload from the TdsRelease table and the filename from the Payload
            string FileNameFromUrl;
            Uri u = new Uri(url);
            // The local name is the last URL segment. A URL ending in /rel/App.jpg gives
            // destDirectory\App.jpg.
            FileNameFromUrl = Path.Combine(_updateDirectory, u.Segments[u.Segments.Length - 1]);

            // An old copy is removed so the File.Exists check below cannot mistake it for a new
            // download.
            if (File.Exists(FileNameFromUrl))
                try { File.Delete(FileNameFromUrl); }
                catch (Exception ex)
                {
                    message = ex.Message;
                    return ERR;
                }

            // Make a local copy for if we need the source of an updated DB object for a later release.
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFile(url, FileNameFromUrl);
                }

            }
            catch (Exception ex)
            {
                // A failed download does not return here. The missing file below gives ERR, and
                // this text stays in message.
                if (ex.InnerException != null)
                {
                    message = ex.InnerException.Message;
                }
                else
                {
                    message = ex.Message;
                }
            }

            string strFullExtension = string.Empty;
            // If we succeeded we need to return the full path to the updatefile for this object.
            if (File.Exists(FileNameFromUrl))
            {
                // We need to do some renaming here before returning.
                // We actually download the files as a .jpg (from Jaldetia FTP Server) and then rename the file as the appropriate filetype here.
                // This prevents unwanted decompression by the FTP Server.
                if (Path.GetExtension(FileNameFromUrl).Equals(".jpg") && !string.IsNullOrEmpty(newExt))
                {
                    strFullExtension = Path.ChangeExtension(FileNameFromUrl, newExt);
                    try
                    {
                        // A file renamed by an earlier run of the same release is replaced.
                        if (File.Exists(strFullExtension))
                            File.Delete(strFullExtension);
                        File.Move(FileNameFromUrl, strFullExtension);
                        message = strFullExtension;
                    }
                    catch
                    {
                        message = "File could not be re-named";
                        return ERR;
                    }
                }
                else
                {
                    strFullExtension = FileNameFromUrl;
                }
                if (File.Exists(strFullExtension))
                {
                    // On success message carries the full path of the file instead of an error.
                    message = strFullExtension;
                    retCode = SUCCESS;
                }
                else
                {
                    retCode = ERR;
                }
            }

            return retCode;

        }
    }

    internal class SourceReleaseHandler : BaseReleaseHandler
    {
        public SourceReleaseHandler(Connectron co)
        {
            _co = co;
            return;
        }

        /// <summary>
        /// Downloads the payload and renames it to .exe. On success returns 2 with the file path in
        /// message. On failure returns ERR with the error text.
        /// </summary>
        public override int ApplyRelease(out string message, TdsRelease.ReleaseRow row, string destDirectory)
        {
            message = string.Empty;
            string FullExtension = row.Payload;
            int retCode = CopyBinaryFromJaldetia(out FullExtension, row.Payload, ".exe", destDirectory);
            if (retCode == ERR)
            {
                message = FullExtension;
                return retCode;
            }

            message = FullExtension;
            return 2;
        }
    }
}
