// Stands in for ExitGames.Diagnostics.Rrd: receives counter samples over UDP and writes them into RRD files through rrdtool.
// A datagram holds one sample per line: "<sender> <app> <counter> <value> [<unixtime>]", fields split by spaces or tabs,
// value a number with '.' as decimal point, time in seconds since 1970 (UTC), the time of arrival when left out.
// Each sample goes to BasePath/<sender>/<app>/<counter>.rrd (one GAUGE data source "value", 10 s step), created when missing.
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ExitGames.Concurrency.Fibers;
using ExitGames.Diagnostics.Counter;
using ExitGames.Diagnostics.Rrd.Configuration;
using ExitGames.Logging;

namespace ExitGames.Diagnostics.Rrd
{
    public class RrdCounterDataReceiver : IDisposable
    {
        static readonly ILogger log = LogManager.GetCurrentClassLogger();
        readonly RrdCounterDataReceiverSection section;
        readonly PoolFiber fiber = new PoolFiber();
        readonly string basePath, rrdTool;
        UdpClient udp;
        volatile bool disposed;

        public RrdCounterDataReceiver(RrdCounterDataReceiverSection section)
        {
            this.section = section;
            basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, section.RrdSettings.BasePath);
            rrdTool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rrdtool.exe");
        }

        public void Start()
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(section.Address), section.Port));
            fiber.Start();
            udp.BeginReceive(OnReceive, null);
            log.InfoFormat("Receiving counter samples on {0}:{1} into {2}", section.Address, section.Port, basePath);
        }

        public void Dispose()
        {
            disposed = true;
            udp?.Close();
        }

        void OnReceive(IAsyncResult result)
        {
            try
            {
                IPEndPoint from = null;
                var data = udp.EndReceive(result, ref from);
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                fiber.Enqueue(() => Write(Encoding.UTF8.GetString(data), now));
            }
            catch (Exception e)
            {
                if (disposed)
                {
                    return;
                }
                log.Error(e);
            }
            udp.BeginReceive(OnReceive, null);
        }

        void Write(string datagram, long now)
        {
            foreach (var line in datagram.Split('\n'))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                var s = Sample.Parse(line, now);
                if (s == null)
                {
                    log.WarnFormat("Skipped counter sample: {0}", line);
                    continue;
                }
                var dir = Path.Combine(basePath, s.Sender, s.App);
                var file = Path.Combine(dir, s.Counter + ".rrd");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(dir);
                    Run("create \"" + file + "\" --start " + (s.Time - 1) + " --step 10 DS:value:GAUGE:120:U:U RRA:AVERAGE:0.5:1:8640 RRA:AVERAGE:0.5:30:2880");
                }
                Run("update \"" + file + "\" " + s.Time + ":" + s.Value.ToString("R", CultureInfo.InvariantCulture));
            }
        }

        void Run(string arguments)
        {
            try
            {
                var info = new ProcessStartInfo(rrdTool, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
                using (var p = Process.Start(info))
                {
                    p.StandardOutput.ReadToEnd();
                    var error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        log.ErrorFormat("rrdtool {0} failed: {1}", arguments, error);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("rrdtool " + arguments, e);
            }
        }
    }
}

namespace ExitGames.Diagnostics.Rrd.Configuration
{
    public class RrdCounterDataReceiverSection : ConfigurationSection
    {
        [ConfigurationProperty("Address", IsRequired = true)]
        public string Address => (string)this["Address"];

        [ConfigurationProperty("Port", IsRequired = true)]
        public int Port => (int)this["Port"];

        [ConfigurationProperty("RrdSettings", IsRequired = true)]
        public RrdSettingsElement RrdSettings => (RrdSettingsElement)this["RrdSettings"];
    }

    public class RrdSettingsElement : ConfigurationElement
    {
        [ConfigurationProperty("BasePath", IsRequired = true)]
        public string BasePath => (string)this["BasePath"];
    }
}
