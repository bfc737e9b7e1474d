/*
 * Wraps machine-level work for the configurator: IIS site setup, IIS restarts, DLL registration,
 * running programs and Windows service control. The instance methods pick an IIS manager once, by
 * the major version of the installed worker process, and hand site and virtual directory work to
 * it. The static methods run regsvr32, sc.exe or iisreset, or use ServiceController and
 * AssemblyInstaller. They report a result code, 1 for success and -1 for failure, with details in
 * an out message.
 */
using System;
using System.Data;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceProcess;
using Jaldetia.Configurator.Utils;
using System.Configuration.Install;
using System.Threading;
using log4net;

/*
DLL refs:
    System.ServiceProcess
    System.Configuration.install
    
*/

namespace Jaldetia.Configurator.BO
{
	/// <summary>
	/// Provides properties and methods for manipulating and documenting a Web server instance.
	/// </summary>
	public class WebServer{

        #region staticLogger
        protected static readonly ILog Log = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	    #endregion

        #region iis manager class
        /// <summary>
        /// Chosen on the first site call and reused for the life of this WebServer.
        /// </summary>
        private IIisManager _iisManager;
	    public DataView GetWebSiteList(out string message)
        {
	        SetIISStrategy();

	        return _iisManager.GetWebSiteList(out message);
	    }

		public int CreateWebSite ( out string message, string WebSiteName, string PhysicalPath)
        {
            SetIISStrategy();

            return _iisManager.CreateWebSite(out message, WebSiteName, PhysicalPath);
        }

		public int CreateVirualDirectory (out string message, string VirtualDirectoryName, string ParentSite, string PhysicalPath)
        {
            SetIISStrategy();

            return _iisManager.CreateVirualDirectory(out message, VirtualDirectoryName, ParentSite, PhysicalPath);
        }

        #endregion
        #region Static Methods

        public static int StopIIS(out string message)
        {
            return StartStopIIS(out message, false);
        }

        public static int StartIIS(out string message)
        {
            return StartStopIIS(out message, true);
        }

        public static int RegisterDLL(out string message, string dllPath)
        {
            message = string.Empty;
            
            string stdOut = string.Empty;
            string stdErr = string.Empty;

            string cmdline = string.Empty;
            // Quotes the path after /s for silent mode, e.g. C:\x\kb.dll becomes /s "C:\x\kb.dll".
            cmdline = "/s \"" + dllPath + "\"";

            Process p = new Process();
            p.StartInfo = new ProcessStartInfo("regsvr32", cmdline);
            p.StartInfo.UseShellExecute = true;

            // Returns 1 once regsvr32 has started and exited, whatever its exit code; only a
            // failure to launch gives -1.
            try
            {
                p.Start();
                p.WaitForExit();
                return 1;
            }
            catch (Exception e)
            {
                message = e.Message;
                return -1;
            }
        }
        public static int RunExe(out string message, string exePath, string args)
        {
            message = string.Empty;

            string stdOut = string.Empty;
            string stdErr = string.Empty;

            // A missing file is caught here rather than by Process.Start. As with RegisterDLL, the
            // program's exit code is not checked.
            if (!File.Exists(exePath))
            {
                message = "File does not exist.";
                return -1;
            }

            Process p = new Process();
            p.StartInfo = new ProcessStartInfo(exePath, args);
            p.StartInfo.UseShellExecute = true;

            try
            {
                p.Start();
                p.WaitForExit();
                return 1;
            }
            catch (Exception e)
            {
                message = e.Message;
                return -1;
            }
        }
        public static int RunServiceAction(out string message, ServiceTaskInfo taskInfo)
        {
            message = string.Empty;

            // Install takes the executable path and every other action takes the service name; an
            // unknown action returns -1 with an empty message.
            switch (taskInfo.ActionType)
            {
                case ServiceTaskInfo.ServiceActionType.Start:
                    return StartService(out message, taskInfo.ServiceName);
                case ServiceTaskInfo.ServiceActionType.Stop:
                    return StopService(out message, taskInfo.ServiceName);
                case ServiceTaskInfo.ServiceActionType.Install:
                    return InstallService(out message, taskInfo.ServicePath);
                case ServiceTaskInfo.ServiceActionType.Uninstall:
                    return DeleteService(out message, taskInfo.ServiceName);
                case ServiceTaskInfo.ServiceActionType.Restart:
                    return RestartService(out message, taskInfo.ServiceName);
                default:
                    return -1;
            }
        }
        public static int StopService(out string message, string serviceName)
        {
            message = String.Empty;
            int maxTime = 2; //two minute max
            ServiceController myService = null;

            // The two-minute deadline counts from method entry and is checked after each 300 ms
            // poll.
            DateTime endTime = DateTime.Now;
            TimeSpan maxSpan = new TimeSpan(0, maxTime, 0);
            try
            {
                 myService = new ServiceController(serviceName);
                 // An already stopped service counts as success without Stop being sent.
                 if (myService.Status == ServiceControllerStatus.Stopped)
                 {
                     return 1;
                 }
                 // The controller used for the status check is disposed and a fresh one sends
                 // Stop; the finally block disposes whichever is current.
                 myService.Dispose();
                 myService = new ServiceController(serviceName);
                 //Leave parms empty so the system default timeout(30 seconds) is used.
                 myService.Stop();
                 while (myService.Status != ServiceControllerStatus.Stopped)
                 {
                     Thread.Sleep(300);
                     // Refresh is needed because ServiceController caches Status; without it, the
                     // loop would see the same value until the deadline.
                     myService.Refresh();

                     if(endTime.Add(maxSpan) < DateTime.Now )
                     {
                         message = "Timeout trying to stop service"; 
                         Log.Info("Timed out trying to stop service");
                         return -1;
                     }
                 }//end while
            }
            catch (Exception ex)
            {
                message = string.Format("Error stopping Service: {0}", ex.Message);
                Log.Error(message, ex);
                return -1;
            }
            finally
            {
                if (myService != null)
                {
                    myService.Dispose();
                }
            }
            return 1;
        }

        public static int StartService(out string message,  string serviceName)
        {
            message = String.Empty;
            ServiceController myService = null;
           
            try
            {
                //opens specified service into memory
                myService = new ServiceController(serviceName);
                // Only a Stopped service is started; running, paused or pending services return 1
                // unchanged.
                if (myService.Status == ServiceControllerStatus.Stopped)
                {
                    myService.Dispose();
                    myService = new ServiceController(serviceName);
                    myService.Start();

                    // Waits only until the status leaves Stopped, so a service still in
                    // StartPending already counts as started. This loop has no deadline.
                    while (myService.Status == ServiceControllerStatus.Stopped)
                    {
                        Thread.Sleep(300);
                        myService.Refresh();
                    }
                }
                
            }
            catch (Exception ex)
           {
                message = string.Format("Error starting Service: {0}", ex.Message);
                Log.Error(message, ex);
                return -1;
            }
            finally
            {
                if (myService != null)
                {
                    myService.Dispose();
                }
            }

            return 1;
        }

        public static int RestartService(out string message, string serviceName)
        {
            message = String.Empty;

            // A failed stop returns its result and message without trying to start.
            int result = StopService(out message, serviceName);
            if(result < 1)
            {
                return result;
            }


            return StartService(out message, serviceName);
        }

        public static int InstallService(out string message, string pathToExe)
        {
            message = string.Empty;

            // A missing executable is reported with its path before any install attempt.
            if(!File.Exists(pathToExe))
            {
                message = string.Format("Service does not exist at: {0}", pathToExe);
                return -1;
            }

            //pulled from msdn example http://msdn.microsoft.com/en-us/library/system.configuration.install.assemblyinstaller.isolate.aspx
            AssemblyInstaller ai = new AssemblyInstaller(pathToExe, new string[]{});
            try
            {
                // UseNewContext gives the install its own context. Commit follows Install, and an
                // exception from either returns -1.
                ai.UseNewContext = true;
                ai.Install(null);
                ai.Commit(null);
            }
            catch(Exception ex)
            {
                message = string.Format("Could not install service: {0}", ex.Message);
                Log.Error(message, ex);
                return -1;
            }

            return 1;
        }

        public static int DeleteService(out string message, string serviceName)
        {
            message = string.Empty;
            
            string stdOut = string.Empty;
            string stdErr = string.Empty;

            string cmdline = string.Empty;
            // Embedded quotes are stripped and null becomes empty, so the name stays one quoted
            // argument: My"Svc gives delete "MySvc".
            cmdline = string.Format("delete \"{0}\"", (serviceName ?? string.Empty).Replace("\"", string.Empty));

            Process p = new Process();
            p.StartInfo = new ProcessStartInfo("sc.exe", cmdline);
            p.StartInfo.UseShellExecute = true;

            try
            {
                p.Start();
                p.WaitForExit();

                // The sc.exe exit code is only logged; the method returns 1 whenever the process
                // ran.
                Log.InfoFormat("Deleted service: {0}; exit code: {1}", serviceName, p.ExitCode);
                return 1;
            }
            catch (Exception e)
            {
                message = e.Message;
                Log.Error(string.Format("Could not delete service: {0}", serviceName), e);
                return -1;
            }
        }




        private static int StartStopIIS(out string message, bool start)
        {
            message = String.Empty;
            string stdOut = String.Empty;
            string stdErr = String.Empty;
            string cmdline = String.Empty;

            if (start)
            {
                cmdline = @"/START";
            }
            else
            {
                cmdline = @"/STOP /TIMEOUT:90";
            }

            Process p = new Process();
            p.StartInfo = new ProcessStartInfo("iisreset", cmdline);
            // Redirecting output requires UseShellExecute false; both streams are read to decide
            // the result.
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.UseShellExecute = false;

            try
            {
                p.Start();
                p.WaitForExit();
                stdOut = p.StandardOutput.ReadToEnd();
                stdErr = p.StandardError.ReadToEnd();

                // Success needs an empty error stream and some standard output, which becomes the
                // message. Otherwise the error text is returned, which is empty when iisreset
                // printed nothing at all.
                if (String.IsNullOrEmpty(stdErr) && !String.IsNullOrEmpty(stdOut))
                {
                    message = stdOut;
                    return 1;
                }
                else
                {
                    message = stdErr;
                    return -1;
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                return -1;
            }
        }

        #endregion

        #region Private Methods

        private void SetIISStrategy()
        {
            // Cached after the first choice, so the version check runs once per instance; versions
            // below 7 get IisSix and all others IisSeven.
            if (_iisManager != null) return;

            int version = GetIISMajorVersion();

            if (version < 7)
            {
                _iisManager = new IisSix();
            }
            else
            {
                _iisManager = new IisSeven();
            }
        }
        /// <summary>
        /// Gets the iis installed.  7 is used to mean Microsoft IIS 7.0 and higher, while 6 is used to mean any version before 7.0.
        /// </summary>
        /// <returns></returns>
        private int GetIISMajorVersion()
        {
            //check file version for IIS 7.0 or higher
            string iisWPPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"inetsrv\w3wp.exe");
            // Reads the file version of w3wp.exe under the system folder's inetsrv. If that file
            // is missing, GetVersionInfo throws FileNotFoundException, which reaches the caller of
            // the site method.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(iisWPPath);
            return myFileVersionInfo.FileMajorPart;
        }
        #endregion
    }
}
