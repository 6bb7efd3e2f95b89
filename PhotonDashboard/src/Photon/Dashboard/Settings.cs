/*
 * Reads the dashboard's application settings once, in a static constructor, and exposes them as
 * read-only static properties. Paths are resolved through PathHelper against the executing
 * assembly. The image path, image update interval, counter receiver section, web IP and web port
 * come from the application configuration. Missing values keep their defaults; unparsable ones are
 * logged and fall back. An exception stops the remaining reads, leaving later fields unassigned.
 */
namespace Photon.Dashboard
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net;

    using ExitGames.Diagnostics.Rrd;
    using ExitGames.Diagnostics.Rrd.Configuration;
    using ExitGames.Logging;

    public static class Settings
    {
        private static readonly ILogger log = LogManager.GetCurrentClassLogger();
        private static readonly string appPath;
        private static readonly string dataPath;
        private static readonly string imagePath;
        /// <summary>
        /// This initializer runs before the static constructor, so 30 is kept when the setting is
        /// absent.
        /// </summary>
        private static readonly int imageUpdateInterval = 30;
        private static readonly RrdCounterDataReceiverSection rrdSection;
        private static readonly IPEndPoint webIpEndpoint;
        private static readonly string webPath;

        static Settings()
        {
            try
            {
                appPath = PathHelper.GetPathFromExecutingAssmbly(string.Empty);

                webPath = Path.Combine(appPath, "Web");

                // This local shadows the field, hence the Settings prefix. ImagePath stays null
                // when the setting is empty.
                string imagePath = ConfigurationManager.AppSettings.Get("ImagePath");
                if (!string.IsNullOrEmpty(imagePath))
                {
                    Settings.imagePath = PathHelper.GetPathFromExecutingAssmbly(imagePath);
                }

                string imageUpdateInterval = ConfigurationManager.AppSettings.Get("ImageUpdateInterval");
                // On failure TryParse writes 0 into the field, so the next line must restore 30.
                // For example, "abc" gives 0 and is then reset to 30.
                if (!string.IsNullOrEmpty(imageUpdateInterval) && !int.TryParse(imageUpdateInterval, out Settings.imageUpdateInterval))
                {
                    Settings.imageUpdateInterval = 30;
                    log.Error($"Failed to parse application setting ImageUpdateInterval. The value {imageUpdateInterval} is not a valid number.");
                }

                // The as cast yields null if the section is missing or of another type, and then
                // DataPath stays null.
                rrdSection = ConfigurationManager.GetSection("CounterReceiver") as RrdCounterDataReceiverSection;
                if (rrdSection != null)
                {
                    dataPath = PathHelper.GetPathFromExecutingAssmbly(rrdSection.RrdSettings.BasePath);
                }

                // Loopback is used when WebIp is empty or cannot be parsed.
                IPAddress ip = IPAddress.Loopback;
                string webIp = ConfigurationManager.AppSettings.Get("WebIp");
                if (!string.IsNullOrEmpty(webIp))
                {
                    if (IPAddress.TryParse(webIp, out IPAddress parsedIp))
                    {
                        ip = parsedIp;
                    }
                    else
                    {
                        log.Error($"Failed to parse application setting WebIp. The value {webIp} is no valid IP address.");
                    }
                }

                int port = 8088;
                string webPort = ConfigurationManager.AppSettings.Get("WebPort");
                if (!string.IsNullOrEmpty(webPort))
                {
                    // Any int is accepted here. A value such as 70000 makes the IPEndPoint
                    // constructor throw, so WebEndpoint stays null.
                    if (Int32.TryParse(webPort, out int parsedPort))
                    {
                        port = parsedPort;
                    }
                    else
                    {
                        log.Error($"Failed to parse application setting WebPort. The value {webPort} is not a valid number.");
                    }
                }

                webIpEndpoint = new IPEndPoint(ip, port);
            }
            catch (Exception ex)
            {
                // Fields assigned before the failure keep their values.
                log.ErrorFormat("Failed to read application settings: {0}", ex);
            }
        }

        public static string AppPath => appPath;

        public static string DataPath => dataPath;

        /// <summary>
        /// Recomputed from AppPath on every access.
        /// </summary>
        public static string GraphConfig => Path.Combine(appPath, "GraphTemplates.xml");

        public static string ImagePath => imagePath;

        public static int ImageUpdateInterval => imageUpdateInterval;

        public static RrdCounterDataReceiverSection RrdReceiverSection => rrdSection;

        public static IPEndPoint WebEndpoint => webIpEndpoint;

        public static string WebPath => webPath;
    }
}
