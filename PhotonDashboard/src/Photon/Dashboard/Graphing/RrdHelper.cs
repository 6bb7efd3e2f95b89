/*
 * Starts rrdtool as a hidden child process with redirected output and collects its result in one
 * of three forms: text lines, raw bytes, or nothing when the output goes to a file. All three
 * treat any text on standard error as failure. Each one catches exceptions, logs them and returns
 * the exception text as the error. CreateRrdProcess does the setup, and each Run method disposes
 * the process it gets from it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ExitGames.Logging;

namespace Photon.Dashboard.Graphing
{
    public class RrdHelper
    {
        private static readonly DateTime UnixTimeBase = new DateTime(1970, 1, 1, 0, 0, 0);

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The process is already started on return; the caller has to read its redirected streams
        /// and dispose it.
        /// </summary>
        public static Process CreateRrdProcess(string rrdToolPath, string arguments, string workingDirectory = null)
        {
            var process = new Process();
            process.StartInfo.FileName = rrdToolPath;
            process.StartInfo.Arguments = arguments;
            // The child's path variable is replaced by the tool's own folder alone.
            process.StartInfo.EnvironmentVariables["path"] = Path.GetDirectoryName(rrdToolPath);
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                process.StartInfo.WorkingDirectory = workingDirectory;
            }

            process.StartInfo.CreateNoWindow = true;
            // Redirecting the streams requires UseShellExecute to be false.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
            return process;
        }

        /// <summary>
        /// Skips the first numberOfLinestoSkip output lines and returns the rest joined with line
        /// breaks, so the text ends with one. Standard error is read only after standard output has
        /// ended, and success means it was empty.
        /// </summary>
        public static bool RunRrdCommandText(string rrdToolPath, string arguments, out string result, out string error,
            string workingDirectory = null, int numberOfLinestoSkip = 0)
        {
            try
            {
                using (var process = CreateRrdProcess(rrdToolPath, arguments, workingDirectory))
                {
                    for (int i = 0; i < numberOfLinestoSkip; i++)
                    {
                        process.StandardOutput.ReadLine();
                    }

                    var stringBuilder = new StringBuilder();

                    // get results in a string
                    var line = process.StandardOutput.ReadLine();
                    while (line != null)
                    {
                        stringBuilder.AppendLine(line);
                        line = process.StandardOutput.ReadLine();
                    }

                    // get error in string
                    error = process.StandardError.ReadToEnd();

                    result = stringBuilder.ToString();
                    return error == string.Empty;
                }
            }
            catch (Exception e)
            {
                Log.Error("RunRrdCommandBinary - arguments: " + arguments, e);
                error = e.ToString();
                result = string.Empty;
                return false;
            }
        }

        /// <summary>
        ///   Runs RRDTool with the given command line and returns its binary standard output.
        /// </summary>
        /// <param name="rrdToolPath">The path of the RRDTool executable.</param>
        /// <param name="arguments">The command line arguments for RRDTool.</param>
        /// <param name="data">The output written by RRDTool.</param>
        /// <param name="error">When false is returned, this error message tries to inform what went wrong.</param>
        /// <param name="workingDirectory">The working directory for RRDTool.</param>
        /// <returns>True if RRDTool reported no error; otherwise false.</returns>
        public static bool RunRrdCommandBinary(string rrdToolPath, string arguments, out byte[] data, out string error,
            string workingDirectory = null)
        {
            try
            {
                using (var process = CreateRrdProcess(rrdToolPath, arguments, workingDirectory))
                {
                    // Standard error is read in the background while standard output is drained,
                    // so both pipes keep being emptied.
                    var errorReader = process.StandardError.ReadToEndAsync();
                    MemoryStream memoryStream = new MemoryStream();
                    byte[] buffer = new byte[256];
                    int bytesread;
                    do
                    {
                        // A read of 0 bytes marks the end of output and ends the loop; that last
                        // pass writes 0 bytes, which changes nothing.
                        bytesread = process.StandardOutput.BaseStream.Read(buffer, 0, buffer.Length);
                        memoryStream.Write(buffer, 0, bytesread);
                    } while (bytesread > 0);

                    // End of output can come before the process exits; waiting makes sure it has
                    // finished before the error text is taken.
                    while (!process.HasExited)
                    {
                        process.WaitForExit();
                    }

                    // get error in string
                    error = errorReader.Result;
                    data = memoryStream.ToArray();
                    return error == string.Empty;
                }
            }
            catch (Exception e)
            {
                Log.Error("RunRrdCommandBinary - arguments: " + arguments, e);
                data = null;
                error = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// For commands that write their result to a file named in the arguments. Standard output
        /// is read and dropped so the process is not held up by a full pipe, and only standard
        /// error decides success.
        /// </summary>
        public static bool RunRrdCommandFile(string rrdToolPath, string arguments, out string error,
            string workingDirectory = null)
        {
            try
            {
                using (var process = CreateRrdProcess(rrdToolPath, arguments, workingDirectory))
                {
                    var errorReader = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    while (!process.HasExited)
                    {
                        process.WaitForExit();
                    }

                    // get error in string
                    error = errorReader.Result;
                    return error == string.Empty;
                }
            }
            catch (Exception e)
            {
                Log.Error("RunRrdCommandBinary - arguments: " + arguments, e);
                error = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Adds the seconds to the 1970 base, which has unspecified DateTimeKind; e.g. 86400 gives
        /// exactly one day after the base, and negative values fall before it.
        /// </summary>
        public static DateTime UnixTimeToDateTime(int unixtime)
        {
            return UnixTimeBase.AddSeconds(unixtime);
        }
    }
}
