/*
 * Answers dashboard graph requests by turning a request path into an application folder and a
 * graph template, then running rrdtool on the command the template builds.
 * ValidateAppIdAndTemplate resolves the path first. GetDashboardImage then renders into a
 * temporary file and returns its bytes, while GetData returns rrdtool's text output. Both run
 * rrdtool with the application folder as working directory, and that is where the bare counter
 * file names from GetDashBoardCommand are looked up. Errors come back as message strings, with
 * null meaning success.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using ExitGames.Concurrency.Fibers;
using ExitGames.Counter.Service.Graphs;
using ExitGames.Logging;

namespace Photon.Dashboard.Graphing
{
    public class PhotonCounterController
    {
        static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        
        readonly PoolFiber fiber;

        private readonly static Dictionary<string, long> TimeStamps = new Dictionary<string, long>();

        private readonly string rrdFilePath;
        private readonly string rrdToolPath;

        private readonly GraphTemplateFactory templateFactory;

        public PhotonCounterController(string rrdToolPath, string rrdFilePath, GraphTemplateFactory factory)
        {
            this.rrdFilePath = rrdFilePath;
            this.templateFactory = factory;
            this.rrdToolPath = rrdToolPath;

            this.fiber = new PoolFiber();
            this.fiber.Start();
        }

        public PhotonCounterController(PoolFiber fiber)
        {
            this.fiber = fiber;
        }

        /// <summary>
        /// True when GetDashboardImage returned no message; data then holds the image bytes, and
        /// otherwise msg holds the reason.
        /// </summary>
        public bool TryGetImage(string path, NameValueCollection queryString, out byte[] data, out string msg)
        {
            msg = this.GetDashboardImage(path, queryString, out data);
            if (msg != null)
            {
                return false;
            }
            
            return true;
        }


        /// <summary>
        /// Returns null on success with resultData filled, or an error message with resultData
        /// null.
        /// </summary>
        public string GetDashboardImage(string path, NameValueCollection queryString, out byte[] resultData)
        {
            string appId;
            string applicationPath;
            GraphTemplate graphTemplate;
            var msg = this.ValidateAppIdAndTemplate(path, out appId, out applicationPath, out graphTemplate);
            if (msg != null)
            {
                resultData = null;
                return msg;
            }

            // create temp file
            string tempFile = Path.GetTempFileName();
            // GetTempFileName creates an empty file under a new name. That name follows "graph" as
            // the output file, quoted so that spaces in the temp path stay in one argument.
            string command = "graph \"" + tempFile + "\" " + graphTemplate.GetDashBoardCommand(appId, queryString);

            string rrdError;
            if (RrdHelper.RunRrdCommandFile(rrdToolPath, command, out rrdError, applicationPath) == false)
            {
                resultData = null;
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Rrd command failed: msg={0}, command={1}", rrdError, command);
                }

                // The temporary file is removed on failure too, so a failed render leaves none
                // behind.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }

                return rrdError;
            }

            if (File.Exists(tempFile))
            {
                // The whole image is read into memory before the temp file is deleted.
                using (var file = new FileStream(tempFile, FileMode.Open))
                {
                    resultData = new byte[file.Length];
                    file.Read(resultData, 0, (int)file.Length);
                }

                File.Delete(tempFile);
                return null;
            }

            resultData = null;
            return "File not found";
        }

        public bool GetData(string path, NameValueCollection queryString, out string result, out string msg)
        {
            result = string.Empty;
            string appId;
            string applicationPath;
            GraphTemplate graphTemplate;
            msg = this.ValidateAppIdAndTemplate(path, out appId, out applicationPath, out graphTemplate);
            if (msg != null)
            {
                return false;
            }

            // Run through RunRrdCommandText, which skips the first output line; the remaining
            // lines, trimmed, become result.
            var command = "graph dummy " + graphTemplate.GetDashBoardCommand(appId, queryString);

            if (RrdHelper.RunRrdCommandText(rrdToolPath, command, out result, out msg, applicationPath, 1) == false)
            {
                return false;
            }

            result = result.Trim();
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("GetData : {0} - {1}", result, applicationPath);
            }

            return true;
        }

        /// <summary>
        /// Example: path "Srv1/Game/Cpu" gives counterName "Cpu", appId "Game" and applicationPath
        /// rrdFilePath\Srv1\Game. All parts but the last form the folder, and the last two parts
        /// give the app id and the template name.
        /// </summary>
        private string ValidateAppIdAndTemplate(string path, out string appId, out string applicationPath, out GraphTemplate graphTemplate)
        {
            appId = string.Empty;
            graphTemplate = null;
            applicationPath = string.Empty;

            if (string.IsNullOrEmpty(path))
            {
                return "<AppId not specified>";
            }

            string[] pathParts = path.Split('/');
            // At least an app id and a template name are needed, so "Cpu" alone is rejected.
            if (pathParts.Length < 2)
            {
                return "AppId or template not specified";
            }

            // split into app and template
            var counterName = pathParts[pathParts.Length - 1];
            appId = pathParts[pathParts.Length - 2];

            // combine rrd files root path, sndr and app and make sure it exists
            applicationPath = this.rrdFilePath;
            for (int i = 0; i < pathParts.Length - 1; i++)
            {
                applicationPath = Path.Combine(applicationPath, pathParts[i]);
            }

            // The folder is checked before the template, so an unknown app is reported even when
            // the template name is also wrong.
            if (!Directory.Exists(applicationPath))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("AppId not found at {0} (path: {1})", applicationPath, path);
                }
                return "AppId not found";
            }

            // get graph template
            if (!this.templateFactory.TryGetTemplate(counterName, out graphTemplate))
            {
                var msg = "Template not found - " + counterName;
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(msg);
                }

                return msg;
            }

            return null;
        }
    }
}
