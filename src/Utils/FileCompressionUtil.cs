/*
 * Extracts zip archives with SharpZipLib's FastZip, raising a progress event for each processed
 * file when a handler is attached, and offers static helpers that fill a buffer from a stream,
 * compare two buffers and inflate a gzip file to UTF-8 text. UnZipFile resets the counter and
 * bounds that ProcessFile reads, so those fields always describe the latest extraction on the
 * instance. Failures come back as -1 or an empty string plus a message rather than as exceptions.
 */
using System;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Core;
using System.IO.Compression;

namespace Jaldetia.Configurator.Utils {
    /// <summary>
    /// compress and decompress file utils
    /// </summary>
    public class FileCompressionUtil {
        /// <summary>
        /// Count of ProcessFile callbacks since the last UnZipFile call, sent as the current
        /// progress value.
        /// </summary>
        private int dircount;
        private int min;
        private int max;
 
        public delegate void FileProgressDelegate(object sender, Jaldetia.Configurator.BO.ProgressBarEventArgs e);
        public event FileProgressDelegate FileProgress;

        public int UnZipFile(out string message, string zipFile, string destPath) {
            message = String.Empty;
   
            this.min = 0;
            // A fixed bound sent in every progress event whatever the archive holds, so Current
            // passes Max once more than 2000 files are processed.
            this.max = 2000;
            this.dircount = 0;

            FastZipEvents events = new FastZipEvents();
            FastZip fastZip= null;

            try {
                fastZip = new FastZip(events);
                fastZip.CreateEmptyDirectories = true;

                // The handler is attached to the same events object FastZip was built with, so
                // registering after construction still takes effect for the extraction below.
                events.ProcessFile += new ProcessFileHandler(ProcessFile);
                // The empty filter extracts every entry.
                fastZip.ExtractZip(zipFile, destPath, String.Empty);

            }
            catch (Exception e) {
                message = e.Message;
                return -1;
            }
            finally {
                fastZip = null;
            }
            // 1 means success; the catch above returns -1 with the exception text.
            return 1;
        }
 

        private void ProcessFile(Object sender, ScanEventArgs e) {
            dircount++;

            BO.ProgressBarEventArgs fileArgs = new Jaldetia.Configurator.BO.ProgressBarEventArgs();
            fileArgs.Min = this.min;
            fileArgs.Max = this.max;
            fileArgs.Current = dircount;
    
            if (FileProgress != null) {
                FileProgress(this, fileArgs);
            }
        }


        /// <summary>
        /// Read all required bytes in Stream!!!
        /// </summary>
        public static int ReadAllBytesFromStream(Stream stream, byte[] buffer)
        {
            int offset = 0;
            int totalCount = 0;
            while (true)
            {
                // Asks for at most 100 bytes per Read and stops once the buffer is full or Read
                // returns 0; a 250-byte buffer over a longer stream takes reads of 100, 100 and 50
                // when each is filled, and returns 250.
                int count = Math.Min(100, buffer.Length - offset);
                if (count <= 0)
                {
                    break;
                }
                int bytesRead = stream.Read(buffer, offset, count);
                if (bytesRead == 0)
                {
                    break;
                }
                offset += bytesRead;
                totalCount += bytesRead;
            }
            return totalCount;
        }

        public static bool CompareData(byte[] buf1, int len1, byte[] buf2, int len2)
        {

            if (len1 != len2)
            {
                return false;
            }
            // Compares only the first len1 bytes, so both arrays must hold at least that many or
            // indexing throws.
            for (int i = 0; i < len1; i++)
            {
                if (buf1[i] != buf2[i])
                {
                    Console.WriteLine("byte {0} is different {1}|{2}", i, buf1[i], buf2[i]);
                    return false;
                }
            }
            return true;

        }


        public static string DecompressTextFile(out string message, string filePath) {

            message = string.Empty;
            string returnText = string.Empty;
            FileStream file = null;
          
            try {

                file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                GZipStream sr = new GZipStream(file, CompressionMode.Decompress);

                // The whole stream is read, however far it inflates.
                MemoryStream inflated = new MemoryStream();
                // The whole decompressed content is held in memory before decoding.
                sr.CopyTo(inflated);
                byte[] data = inflated.ToArray();

                file.Close();

                returnText = System.Text.Encoding.UTF8.GetString(data);
            }
            catch (Exception e) {

                if (file != null) file.Close();
                message = string.Format("Error: decompressing data: {0}", e.Message);
                // An empty string also results from an empty archive, so callers tell failure
                // apart by a non-empty message.
                return string.Empty;
            }
            
            return returnText;
        }
    }
}
