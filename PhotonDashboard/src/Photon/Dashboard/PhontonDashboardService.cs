/*
 * Runs the dashboard as a Windows service, or from a console through StartAsConsole and
 * StopConsole. Start-up creates the RRD counter receiver, then the graph template factory with its
 * PhotonCounterController, then an HttpListener with an NVelocity engine; if the receiver cannot
 * be created, the service stops before the rest. Each request is routed by its path. "/Counter"
 * paths go to the controller for images or data, ".html" and ".htm" paths are rendered as
 * NVelocity templates filled with machine, app and counter names from the data folders, and other
 * paths are served as files from the web folder. Requests are handled one after another, because
 * the next accept starts only after the current request is finished.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceProcess;

using ExitGames.Diagnostics.Counter;
using ExitGames.Diagnostics.Rrd;

using ExitGames.Concurrency.Fibers;
using ExitGames.Counter.Service;
using Photon.Dashboard.Graphing;
using ExitGames.Counter.Service.Graphs;

using System.IO;
using System.Reflection;
using Commons.Collections;
using ExitGames.Logging;
using NVelocity;
using NVelocity.App;
using NVelocity.Context;
using log4net.Config;

namespace Photon.Dashboard
{
    public partial class PhontonDashboardService : ServiceBase
    {
        private static readonly ILogger log = LogManager.GetCurrentClassLogger();
        RrdCounterDataReceiver counterDataReceiver = null;

        private HttpListener httpListener = null;

        /// <summary>
        /// Page templates keyed by request path, ignoring case; shared by all instances and guarded
        /// by locking the dictionary itself.
        /// </summary>
        private static Dictionary<string, Template> templateDict = new Dictionary<string, Template>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Created in InitWebServer and used by ProcessHtmlRequest; being static, it is replaced if
        /// another instance starts its web server.
        /// </summary>
        private static VelocityEngine velocity = null;
        private GraphTemplateFactory templateFactory;
        private PhotonCounterController counterController;

        /// <summary>
        /// Runs once per process before the first instance is created, pointing ExitGames logging
        /// at log4net configured from log4net.config.
        /// </summary>
        static PhontonDashboardService()
        {
            LogManager.SetLoggerFactory(ExitGames.Logging.Log4Net.Log4NetLoggerFactory.Instance);
            InitLog4Net();
        }

        public PhontonDashboardService()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Runs the same start logic the service control manager would, so the program can run in a
        /// console.
        /// </summary>
        public void StartAsConsole(string[] args)
        {
            this.OnStart(args);
        }

        public void StopConsole()
        {
            this.OnStop();
        }

        /// <summary>
        /// The order matters: the controller needs the template factory, and the web server sends
        /// /Counter requests to that controller. An exception from any step is logged and OnStart
        /// returns normally, skipping the steps after it.
        /// </summary>
        protected override void OnStart(string[] args)
        {            
            try
            {
                if (log.IsInfoEnabled) log.Info("Service is starting");
                
                // init rrdreceiver
                if (!InitReceiver())
                {
                    this.Stop();
                    return;
                }

                InitGraphTemplates();

                InitWebServer();

                base.OnStart(args);
                if (log.IsInfoEnabled) log.Info("Service started successfully.");
            }
            catch (Exception e)
            {
                log.Error("Failed to start service", e);
            }            
        }

        /// <summary>
        /// Setting httpListener to null lets a callback still in flight see that the service
        /// stopped and return early.
        /// </summary>
        protected override void OnStop()
        {
            if (log.IsInfoEnabled) log.Info("Service is stopping");

            if (this.counterDataReceiver != null)
            {
                this.counterDataReceiver.Dispose();
            }

            if (this.httpListener != null)
            {
                this.httpListener.Stop();
                this.httpListener.Close();
                this.httpListener = null;
            }

            base.OnStop();
            if (log.IsInfoEnabled) log.Info("Service stopped successfully.");
        }


        /// <summary>
        /// Without the graph configuration file, neither the factory nor the controller is created
        /// and only a log entry is written. The factory watches the file, so template edits apply
        /// without a restart, and rrdtool.exe is expected in this assembly's folder.
        /// </summary>
        void InitGraphTemplates()
        {
            if (!File.Exists(Settings.GraphConfig))
            {
                if (log.IsInfoEnabled) log.InfoFormat("Graph handler not created: Could not find {0}", Settings.GraphConfig);
                return;
            }

            templateFactory = new GraphTemplateFactory(Settings.GraphConfig, true);

            var location = Assembly.GetAssembly(this.GetType()).Location;
            var folder = Path.GetDirectoryName(location);
            string externalToolPath = Path.Combine(folder, "rrdtool.exe");

            this.counterController = new PhotonCounterController(externalToolPath, Settings.DataPath, this.templateFactory);
        }

        private static void InitLog4Net()
        {
            string log4netPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config");
            FileInfo fileInfo = new FileInfo(log4netPath);
            XmlConfigurator.Configure(fileInfo);
        }

        /// <summary>
        /// Returns false when the receiver section is missing or when construction or Start throws;
        /// the exception is logged.
        /// </summary>
        private bool InitReceiver()
        {
            try
            {
                if (Settings.RrdReceiverSection == null)
                {
                    log.Error("Receiver configuration is missing");
                    return false;
                }

                this.counterDataReceiver = new RrdCounterDataReceiver(Settings.RrdReceiverSection);
                this.counterDataReceiver.Start();
                return true;
            }
            catch (Exception e)
            {
                log.Error(e);
                return false;
            }
        }

        private void InitWebServer()
        {
            try
            {
                // NVelocity loads templates by path relative to Settings.WebPath.
                velocity = new VelocityEngine();
                ExtendedProperties props = new ExtendedProperties();
                props.AddProperty("resource.loader", "file");
                props.AddProperty("file.resource.loader.path", Settings.WebPath);
                velocity.Init(props);

                this.httpListener = new HttpListener();
                this.httpListener.Prefixes.Add("http://" + Settings.WebEndpoint + "/");
                this.httpListener.Start();
                // Only one accept is pending at a time, and HttpListenerCallBack starts the next
                // one when it finishes.
                this.httpListener.BeginGetContext(HttpListenerCallBack, null);
                if (log.IsInfoEnabled) log.InfoFormat("Created web server listening on {0}", Settings.WebEndpoint);
            }
            catch (Exception e)
            {
                if (log.IsErrorEnabled) log.Error("Failed to create web server", e);
            }
        }

        private void HttpListenerCallBack(IAsyncResult result)
        {
            // Copied to a local because OnStop can set the field to null while this runs.
            var listener = this.httpListener;
            if (listener == null)
            {
                return;
            }

            HttpListenerContext context;
            try
            {
                // EndGetContext fails once the listener is stopped; the filter below swallows only
                // that case, and the callback then returns without starting another accept.
                context = listener.EndGetContext(result);
            }
            catch (Exception) when (!listener.IsListening)
            {
                // the service stopped while this request was pending
                return;
            }

            try
            {
                // invalid request
                if (string.IsNullOrEmpty(context.Request.Url.LocalPath))
                {
                    context.Response.Close();
                    return;
                }

                var localPath = context.Request.Url.LocalPath;

                // counter service
                if (localPath.StartsWith("/Counter", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Matches any path that begins with "/Counter" in any case, e.g.
                    // "/counter/GetImage/..."; ProcessImageRequest answers 404 for other
                    // sub-paths.
                    this.ProcessImageRequest(localPath, context);
                    return;
                }

                // static content - /something .. use default doc
                if (localPath.StartsWith("/"))
                {
                    // "/" maps to "Default.html", and "/css/site.css" maps to "css/site.css", a
                    // path relative to the web folder.
                    localPath = localPath.Length > 1 ? localPath.Substring(1) : "Default.html";
                }

                // process file or dynamic content
                string extension = Path.GetExtension(localPath);
                if (string.IsNullOrEmpty(extension))
                {
                    extension = string.Empty;
                }
                // Only ".html" and ".htm", in any case, are rendered as templates; a path with no
                // extension is served as a file.
                switch (extension.ToLower())
                {
                    case ".html":
                    case ".htm":
                        this.ProcessHtmlRequest(localPath, context);
                        break;
                    default:
                        this.ProcessFileRequest(localPath, context);
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error(e);
                try
                {
                    // Setting the status throws InvalidOperationException once headers are sent,
                    // and that exception is ignored; Abort then drops the connection either way.
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch (InvalidOperationException)
                {
                    // the reply was already sent or closed
                }
                context.Response.Abort();
            }
            finally
            {
                // A new accept is started only while the listener runs, so none begins after
                // OnStop.
                if (listener.IsListening)
                {
                    listener.BeginGetContext(HttpListenerCallBack, null);
                }
            }
        }

        /// <summary> Handles file requests and returns the file content.</summary>
        private void ProcessFileRequest(string localPath, HttpListenerContext context)
        {
            try
            {
                // GetFullPath resolves ".." segments, and the result must lie below
                // Settings.WebPath; e.g. "../other.txt" resolves outside it and gets 404. The
                // comparison uses WebPath as configured, so it has to be a full path with no
                // trailing separator.
                string filePath = Path.GetFullPath(Path.Combine(Settings.WebPath, localPath));
                if (filePath.StartsWith(Settings.WebPath + Path.DirectorySeparatorChar) && File.Exists(filePath))
                {
                    byte[] buffer;
                    using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        buffer = new byte[file.Length];
                        // The whole file is read into memory before any byte is sent.
                        file.Read(buffer, 0, (int)file.Length);
                    }

                    // write buffer
                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                }
                else
                {
                    context.Response.StatusCode = (int) HttpStatusCode.NotFound;
                }
            }
            finally
            {
                // The response is closed even when reading throws, and the exception still reaches
                // HttpListenerCallBack.
                context.Response.OutputStream.Close();
                context.Response.Close();
            }

        }

        /// <summary> Handles html requests and returns the processed html.</summary>
        private void ProcessHtmlRequest(string localPath, HttpListenerContext context)
        {
            Template template;
            // Lookup and load happen under the lock, so each path is loaded at most once. A path
            // that failed to load is cached as null and keeps answering 404 until the service
            // restarts.
            lock (templateDict)
            {
                if (!templateDict.TryGetValue(localPath, out template))
                {
                    try
                    {
                        template = velocity.GetTemplate(localPath);
                    }
                    catch (Exception)
                    {
                        template = null;
                    }

                    templateDict.Add(localPath, template);
                }
            }

            if (template == null)
            {
                // template notfound
                context.Response.StatusCode = (int) HttpStatusCode.NotFound;
                context.Response.OutputStream.Close();
                context.Response.Close();
                return;
            }

            // The "sender" query value selects the machine folder under Settings.DataPath; without
            // it, the local machine name is used.
            var currentMachine = context.Request.QueryString["sender"] ?? Environment.MachineName;

            // create velocity context
            VelocityContext vcontext = new VelocityContext();

            // add current / sender
            vcontext.Put("currentMachine", currentMachine);

            // add sender
            var machines = GetSubfolders(Settings.DataPath);
            vcontext.Put("machines", machines);

            // add apps
            var apps = GetSubfolders(Path.Combine(Settings.DataPath, currentMachine));
            vcontext.Put("apps", apps);

            // add app
            if (context.Request.QueryString["app"] != null)
            {
                // Example: ?sender=Srv1&app=Game makes currentMachine "Srv1\Game", so images lists
                // the counters in DataPath\Srv1\Game, while apps still lists the folders of Srv1.
                currentMachine = Path.Combine(currentMachine, context.Request.QueryString["app"]);
            }

            // add images
            var images = GetSenderImages(currentMachine);

            vcontext.Put("sender", currentMachine);
            vcontext.Put("images", images);
            
            // generate output from template and context
            StringWriter writer = new StringWriter();
            template.Merge(vcontext, writer);

            // send response
            var content = System.Text.Encoding.UTF8.GetBytes(writer.ToString());
            var response = context.Response;
            response.ContentType = "text/html";
            // The page is encoded as UTF-8, and its byte length is set before the body is written.
            response.ContentLength64 = content.Length;
            var output = response.OutputStream;
            output.Write(content, 0, content.Length);
            output.Close();
        }

        /// <summary>
        /// Strips "/Counter" and then dispatches. "/Counter/GetImage/Srv1/Game/Cpu" passes
        /// "Srv1/Game/Cpu" to TryGetImage, and "/GetData/..." works the same way with GetData. On
        /// failure the error text is sent as plain text with the default status code, and any other
        /// sub-path gets 404.
        /// </summary>
        private void ProcessImageRequest(string localPath, HttpListenerContext context)
        {
            // query parameters
            var originalPath = localPath.Substring("/Counter".Length);

            if (originalPath.StartsWith("/GetImage/", StringComparison.InvariantCultureIgnoreCase))
            {
                originalPath = originalPath.Substring("/GetImage/".Length);
                byte[] data;
                string error;
                var requestResult = this.counterController.TryGetImage(originalPath, context.Request.QueryString, out data, out error);
                if (requestResult == false)
                {
                    context.Response.ContentType = "text/plain";
                    var writer = new StreamWriter(context.Response.OutputStream);
                    writer.Write(error);
                    writer.Flush();

                    // return 
                    context.Response.Close();
                    return;
                }
                context.Response.ContentType = "image/png";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);

                context.Response.OutputStream.Flush();
                context.Response.Close();

            }
            else if (originalPath.StartsWith("/GetData/", StringComparison.InvariantCultureIgnoreCase))
            {
                originalPath = originalPath.Substring("/GetData/".Length);
                string data;
                string error;
                var requestResult = this.counterController.GetData(originalPath, context.Request.QueryString, out data, out error);
                if (requestResult == false)
                {
                    context.Response.ContentType = "text/plain";
                    var writer = new StreamWriter(context.Response.OutputStream);
                    writer.Write(error);
                    writer.Flush();

                    // return 
                    context.Response.Close();
                    return;
                }
                context.Response.ContentType = "text/plain";
                var dataWriter = new StreamWriter(context.Response.OutputStream);
                dataWriter.Write(data);
                dataWriter.Flush();

                // return 
                context.Response.Close();
            }
            else
            {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                context.Response.Close();
                return;
            }
        }

        /// <summary>
        /// Returns counter names for a machine or machine\app folder: "Cpu.rrd" gives "Cpu", names
        /// starting with "_" are left out, and a missing folder yields an empty array.
        /// </summary>
        private static string[] GetSenderImages(string sender)
        {
            var senderImagesPath = Path.Combine(Settings.DataPath, sender);
            if (!Directory.Exists(senderImagesPath))
            {
                return new string[0];
            }

            var allImagePaths = Directory.GetFiles(senderImagesPath, "*.rrd");
            var allImageNames = new List<string>();
            for (int i = 0; i < allImagePaths.Length; i++)
            {
                var name = Path.GetFileName(allImagePaths[i]);
                if (name != null && !name.StartsWith("_"))
                {
                    allImageNames.Add(name.Substring(0, name.Length - ".rrd".Length));
                }
            }

            return allImageNames.ToArray();
        }

        /// <summary>
        /// Returns folder names only, not full paths, e.g. DataPath\Srv1 becomes "Srv1"; a missing
        /// folder yields an empty array.
        /// </summary>
        private static string[] GetSubfolders(string path)
        {
            if (!Directory.Exists(path))
            {
                return new string[0];
            }

            var directories = Directory.GetDirectories(path);
            for (int i = 0; i < directories.Length; i++)
            {
                directories[i] = new DirectoryInfo(directories[i]).Name;
            }

            return directories;
        }
    }
}
