/*
 * Runs the dashboard either as a Windows service or as a console program, and can register or
 * remove it as a service. When the process is not interactive, a service instance is handed to
 * ServiceBase.Run. Otherwise the first argument chooses install (-i), uninstall (-u) or console
 * mode. Install and uninstall run InstallUtil.exe against PhotonDashboard.exe, wait for it and
 * return its exit code; a second argument "-s" skips the result message and key wait.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using ExitGames.Logging;
using ExitGames.Logging.Log4Net;
using log4net.Config;

namespace Photon.Dashboard
{
	public static class Program
	{
        public static int Main(string[] args)
		{
            // A non-interactive process is taken to be started by the service controller;
            // ServiceBase.Run blocks until the service stops.
            if(!System.Environment.UserInteractive)
            {
                PhontonDashboardService service = new PhontonDashboardService();


                ServiceBase[] ServicesToRun = new ServiceBase[] { service };
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
                try
                {
                    if (args.Length > 0)
                    {
                        // Lower-cased and trimmed, so "-I" also matches; any other first argument
                        // falls through to console mode.
                        switch (args[0].ToLower().Trim())
                        {
                            case "-i":
                                return InstallAsService(args);
                            case "-u":
                                return UnInstallService(args);
                        }
                    }

                    RunAsConsole(args);
                }
                catch(Exception e)
                {
                    // Any exception from install, uninstall or console mode is printed and waits
                    // for a key so it stays visible, then Main returns -1.
                    Console.WriteLine(e);
                    Console.ReadKey(true);
                    return -1;
                }
            }

            return 0;
		}

        private static int InstallAsService(params string[] args)
        {
            // Silent mode only counts as the second argument, as in "-i -s".
            bool silentmode = args.Length > 1 && args[1].ToLower().Trim() == "-s";

            ProcessStartInfo processInfo = new ProcessStartInfo();

            string dirpath = RuntimeEnvironment.GetRuntimeDirectory();

            // InstallUtil.exe is taken from the directory of the runtime this process is running
            // on.
            processInfo.FileName = Path.Combine(dirpath, "InstallUtil.exe");
            // The path is quoted so spaces in the install directory stay one argument.
            processInfo.Arguments = "/i \"" + PathHelper.GetPathFromExecutingAssmbly("PhotonDashboard.exe") + "\"";
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            Process process = Process.Start(processInfo);
            // Waiting makes ExitCode readable; it becomes Main's return value.
            process.WaitForExit();

            if (process.ExitCode == 0 && !silentmode)
            {
                Console.WriteLine("Service successfully installed");
                Console.ReadKey(true);
            }

            if (process.ExitCode != 0 && !silentmode)
            {
                Console.WriteLine("Installing service failed");
                Console.ReadKey(true);
            }

            return process.ExitCode;
        }

        private static void RunAsConsole(string[] args)
        {
            PhontonDashboardService service = new PhontonDashboardService();
             
            // The service is stopped only after a key press, after StartAsConsole returns.
            service.StartAsConsole(args);
            Console.WriteLine();
            Console.WriteLine("Press any key to stop");
            Console.ReadKey(true);
            service.StopConsole();
        }

        private static int UnInstallService(params string[] args)
        {
            bool silentmode = args.Length > 1 && args[1].ToLower().Trim() == "-s";

            ProcessStartInfo processInfo = new ProcessStartInfo();

            string dirpath = RuntimeEnvironment.GetRuntimeDirectory();

            processInfo.FileName = Path.Combine(dirpath, "InstallUtil.exe");
            // Same flow as InstallAsService, with /u to remove the service.
            processInfo.Arguments = "/u \"" + PathHelper.GetPathFromExecutingAssmbly("PhotonDashboard.exe") + "\"";
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            Process process = Process.Start(processInfo);
            process.WaitForExit();

            if (process.ExitCode == 0 && !silentmode)
            {
                Console.WriteLine("Service successfully uninstalled");
                Console.ReadKey(true);
            }

            if (process.ExitCode != 0 && !silentmode)
            {
                Console.WriteLine("Uninstalling service failed");
                Console.ReadKey(true);
            }

            return process.ExitCode;
        }
	}
}
