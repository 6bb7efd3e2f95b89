/*
 * Runs the dashboard as a real mono-service process and tests it from outside. Counter lines go in
 * over UDP, stored samples are read back with rrdtool, pages come from its web server, and the log
 * file is checked. DashboardService copies the build output into a new temporary folder, writes a
 * config with two fresh ports and waits for the service to report that it started. DashboardTests
 * share one DashboardService through an xUnit class fixture, so each test uses its own sender
 * name. DashboardSettingsTests build and dispose their own service with bad settings, and
 * GraphTemplateTests call GraphTemplate directly without a process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.Dashboard
{
    // One copy of the dashboard's build output, started under mono-service with free ports.
    public sealed class DashboardService : IDisposable
    {
        /// <summary>
        /// A Guid makes the folder unique, so copies started by different fixtures never share data
        /// or logs; Dispose deletes it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dash" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so both ports are known when the
        /// config text below is built. Each port comes from its own call to FreePort.
        /// </summary>
        public readonly int WebPort = FreePort(), UdpPort = FreePort();
        readonly Process process;

        public DashboardService() : this(null)
        {
        }

        /// <summary>
        /// With null the appSettings element gets the default WebIp and WebPort; any other string
        /// replaces the whole element, so a caller that passes it also chooses the port settings.
        /// </summary>
        internal DashboardService(string appSettings)
        {
            // The trailing '/' is trimmed so that Path.GetDirectoryName gives the parent folder,
            // not the bin folder itself.
            var bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            var repo = bin;
            // Walks up from the test's bin folder until a folder holds PhotonDashboard. If none
            // does, GetDirectoryName ends at null and Path.Combine throws ArgumentNullException.
            while (!Directory.Exists(Path.Combine(repo, "PhotonDashboard")))
            {
                repo = Path.GetDirectoryName(repo);
            }
            // Uses the name of the bin folder's parent as the build configuration. For example,
            // bin = /r/tests/bin/Debug/net48 gives the parent /r/tests/bin/Debug, so the name is
            // "Debug" and output = /r/PhotonDashboard/bin/Debug/net48.
            var output = Path.Combine(repo, "PhotonDashboard", "bin", Path.GetFileName(Path.GetDirectoryName(bin)), "net48");
            Directory.CreateDirectory(Dir);
            // "output/." copies the folder's contents, hidden files included, into Dir.
            // WaitForExit makes the copy finish before the config below overwrites the copied one.
            Process.Start("cp", $"-a \"{output}/.\" \"{Dir}\"").WaitForExit();
            // Removes any log copied from the build output so that Log holds only this run;
            // otherwise the wait below could match an older "Service started successfully".
            if (Directory.Exists(Path.Combine(Dir, "log")))
            {
                Directory.Delete(Path.Combine(Dir, "log"), true);
            }
            // The counter receiver listens on loopback at UdpPort and keeps its RRD files under
            // "data". The tests later read these files as data/{sender}/{app}/{counter}.rrd inside
            // Dir.
            File.WriteAllText(Path.Combine(Dir, "PhotonDashboard.exe.config"), $@"<configuration>
  <configSections><section name=""CounterReceiver"" type=""ExitGames.Diagnostics.Rrd.Configuration.RrdCounterDataReceiverSection, ExitGames"" /></configSections>
  <CounterReceiver Address=""127.0.0.1"" Port=""{UdpPort}""><RrdSettings BasePath=""data"" /></CounterReceiver>
  <appSettings>{appSettings ?? $@"<add key=""WebIp"" value=""127.0.0.1"" /><add key=""WebPort"" value=""{WebPort}"" />"}</appSettings>
</configuration>");
            // --no-daemon keeps the service in this child process so that Dispose can kill it. -d
            // makes Dir the working folder, so the relative "data" and "log" paths end up in Dir.
            process = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:\"{Dir}/lock\" -d:\"{Dir}\" \"{Dir}/PhotonDashboard.exe\"") { UseShellExecute = false });
            // The result is ignored: a service that logs neither line only costs the 30-second
            // wait, and the tests then fail on their own assertions.
            WaitFor(() => Log.Contains("Service started successfully") || Log.Contains("Failed to start"));
        }

        /// <summary>
        /// Gives an empty string until the service has created its log file, so WaitFor conditions
        /// on Log can poll from the start.
        /// </summary>
        public string Log => File.Exists(Path.Combine(Dir, "log/PhotonDashboard.log")) ? Read(Path.Combine(Dir, "log/PhotonDashboard.log")) : "";

        static string Read(string file)
        {
            // FileShare.ReadWrite allows the read while the running service still holds the log
            // open for writing.
            using (var s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new StreamReader(s).ReadToEnd();
            }
        }

        static int FreePort()
        {
            // Port 0 lets the system pick an unused port. The listener is stopped at once so the
            // service can bind that number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Polls every 200 ms until the deadline and then checks once more, so a condition that
        /// turns true right at the end still counts. With the default of 30 seconds that is about
        /// 150 polls.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
            {
                if (condition())
                {
                    return true;
                }
            }
            return condition();
        }

        public void Send(params string[] lines)
        {
            using (var udp = new UdpClient())
            {
                // All lines go in one datagram, separated by "\n", so the service has to split a
                // single packet into several samples.
                var data = Encoding.UTF8.GetBytes(string.Join("\n", lines));
                udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, UdpPort));
            }
        }

        // Sends six samples ten seconds apart ending now, and waits for the last to be stored.
        public void SendSeries(string sender, string app, string counter)
        {
            // Six samples go at t, t+10 … t+50 with values 40 to 45, where t is now minus 60
            // seconds. The last sample therefore lies 10 seconds in the past, and the wait
            // succeeds only once rrdtool lastupdate shows "t+50: 45".
            var t = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
            var lines = new string[6];
            for (int i = 0; i < 6; i++)
            {
                lines[i] = $"{sender} {app} {counter} {40 + i} {t + 10 * i}";
            }
            Send(lines);
            Assert.True(WaitFor(() => Rrd("lastupdate", $"data/{sender}/{app}/{counter}.rrd").Contains($"{t + 50}: 45")));
        }

        public string Rrd(string command, string file)
        {
            // A missing file gives "" instead of running rrdtool, so WaitFor callers keep polling
            // until the service has created the file.
            if (!File.Exists(Path.Combine(Dir, file)))
            {
                return "";
            }
            var p = Process.Start(new ProcessStartInfo("rrdtool", $"{command} \"{Path.Combine(Dir, file)}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so the child cannot block on
            // a full output pipe.
            var text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        public byte[] Get(string path, out HttpStatusCode status, out string contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{WebPort}{path}");
            // Without a proxy the request goes straight to the loopback web server. Both timeouts
            // are 20 seconds.
            request.Proxy = null;
            request.Timeout = request.ReadWriteTimeout = 20000;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                status = response.StatusCode;
                contentType = response.ContentType;
                return body.ToArray();
            }
        }

        public string GetText(string path, out HttpStatusCode status)
        {
            // The content type is discarded; the body is decoded as UTF-8.
            return Encoding.UTF8.GetString(Get(path, out status, out _));
        }

        public void Dispose()
        {
            try
            {
                process.Kill();
                process.WaitForExit();
            }
            catch (InvalidOperationException)
            {
            }
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// xUnit creates one DashboardService before the first test of this class and disposes it after
    /// the last, so all these tests share one process and data folder.
    /// </summary>
    public class DashboardTests : IClassFixture<DashboardService>
    {
        readonly DashboardService service;

        public DashboardTests(DashboardService service)
        {
            this.service = service;
        }

        [Fact]
        public void StartsUnderMonoServiceWithReceiverTemplatesAndWebServer()
        {
            var log = service.Log;
            Assert.Contains("PhontonDashboardService - Service is starting", log);
            Assert.Contains($"Receiving counter samples on 127.0.0.1:{service.UdpPort}", log);
            Assert.Contains("Initalizing graph templates from", log);
            Assert.Contains($"Created web server listening on 127.0.0.1:{service.WebPort}", log);
            Assert.Contains("PhontonDashboardService - Service started successfully.", log);
        }

        [Fact]
        public void WritesCounterSamplesIntoRrdFilesAndSkipsBadLines()
        {
            // Only the first line is a valid sample. The others have "../up" as app, "a/b" as
            // counter, no value, and the non-numeric value "x".
            service.Send("rx-host game Players 7", "rx-host ../up Players 1", "rx-host game a/b 1", "rx-host game Players", "rx-host game Players x");
            // The lastupdate output shows the stored value after "timestamp:", so ": 7" means the
            // valid sample was written.
            Assert.True(DashboardService.WaitFor(() => service.Rrd("lastupdate", "data/rx-host/game/Players.rrd").Contains(": 7")));
            Assert.Contains("ds[value].type = \"GAUGE\"", service.Rrd("info", "data/rx-host/game/Players.rrd"));
            Assert.True(DashboardService.WaitFor(() => service.Log.Contains("Skipped counter sample: rx-host game Players x")));
            // The third expected text ends in "\n" because "Skipped counter sample: rx-host game
            // Players" alone is also the start of the line logged for "… Players x".
            foreach (var bad in new[] { "rx-host ../up Players 1", "rx-host game a/b 1", "rx-host game Players\n" })
            {
                Assert.Contains("Skipped counter sample: " + bad, service.Log);
            }
            // No data/up folder exists, so the "../up" app never made a path outside the data
            // folder.
            Assert.False(Directory.Exists(Path.Combine(service.Dir, "data/up")));
        }

        [Fact]
        public void ServesStaticFilesOr404()
        {
            // Static files are served from Dir/Web: a file written there is returned, a missing
            // one gives 404.
            File.WriteAllText(Path.Combine(service.Dir, "Web/site.css"), "body { color: red }");
            Assert.Equal("body { color: red }", service.GetText("/site.css", out var status));
            Assert.Equal(HttpStatusCode.OK, status);
            service.GetText("/none.css", out status);
            Assert.Equal(HttpStatusCode.NotFound, status);
            // An absolute path to a file inside Dir but outside Web also gives 404.
            service.GetText("/" + service.Dir + "/PhotonDashboard.exe.config", out status);
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public void PageListsMachinesAppsAndImages()
        {
            service.Send("page-host page-app Cpu 1", "page-host page-app Memory 2");
            // The page is requested only after both RRD files exist, so the page can list both
            // counters.
            Assert.True(DashboardService.WaitFor(() => File.Exists(Path.Combine(service.Dir, "data/page-host/page-app/Memory.rrd"))));
            var page = service.GetText("/?sender=page-host&app=page-app", out var status);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("<a href=\"?sender=page-host\">page-host</a>", page);
            Assert.Contains("<a href=\"?sender=page-host&amp;app=page-app\">page-app</a>", page);
            Assert.Contains("<img src=\"/Counter/GetImage/page-host/page-app/Cpu\"", page);
            Assert.Contains("<img src=\"/Counter/GetImage/page-host/page-app/Memory\"", page);
            Assert.DoesNotContain("$", page);
            service.GetText("/missing.html", out status);
            Assert.Equal(HttpStatusCode.NotFound, status);
            File.WriteAllText(Path.Combine(service.Dir, "outside.html"), "outside");
            service.GetText("/" + service.Dir + "/outside.html", out status);
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public void GetImageReturnsPngOrErrorText()
        {
            service.SendSeries("img-host", "img-app", "Cpu");
            var png = service.Get("/Counter/GetImage/img-host/img-app/Cpu", out var status, out var type);
            Assert.Equal("image/png", type);
            // These four bytes are the start of the PNG file signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });
            // An unknown app and a counter without a graph template both give error text with
            // text/plain instead of an image.
            Assert.Equal("AppId not found", Encoding.UTF8.GetString(service.Get("/Counter/GetImage/img-host/other/Cpu", out status, out type)));
            Assert.Equal("text/plain", type);
            Assert.Equal("Template not found - Disk", service.GetText("/Counter/GetImage/img-host/img-app/Disk", out status));
        }

        [Fact]
        public void GetDataReturnsTheTemplatesPrintedValue()
        {
            service.SendSeries("data-host", "data-app", "Memory");
            var text = service.GetText("/Counter/GetData/data-host/data-app/Memory", out var status);
            Assert.Equal(HttpStatusCode.OK, status);
            var value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            // The samples were 40 to 45, so the printed value must lie in that range whatever
            // consolidation the template uses.
            Assert.InRange(value, 40, 45);
        }

        [Fact]
        public void ReloadsTheTemplateFileOnChange()
        {
            service.SendSeries("reload-host", "reload-app", "Load");
            // Before the template file is changed there is no "Load" template.
            Assert.Equal("Template not found - Load", service.GetText("/Counter/GetData/reload-host/reload-app/Load", out _));
            var file = Path.Combine(service.Dir, "GraphTemplates.xml");
            // Adds a "Load" template that prints the maximum and a "Wide" template with 40 PRINT
            // elements, each 2000 characters wide, so rrdtool prints about 80,000 characters.
            File.WriteAllText(file, File.ReadAllText(file).Replace("</GraphTemplates>",
                "<Template Name=\"Load\">--start -1h DEF:v={$$Load}:value:AVERAGE LINE1:v#FF0000 PRINT:v:MAX:max=%.0lf</Template>"
                + "<Template Name=\"Wide\">--start -1h DEF:v={$$Load}:value:AVERAGE LINE1:v#FF0000" + new StringBuilder().Insert(0, " PRINT:v:LAST:%2000.0lf", 40) + "</Template></GraphTemplates>"));
            // Polls because the service reloads the template file on its own after the change;
            // "max=4" accepts any maximum from 40 to 45.
            Assert.True(DashboardService.WaitFor(() => service.GetText("/Counter/GetData/reload-host/reload-app/Load", out _).StartsWith("max=4")));

            // A template printing more than a pipe holds still draws.
            service.Get("/Counter/GetImage/reload-host/reload-app/Wide", out _, out var type);
            Assert.Equal("image/png", type);
        }
    }

    public class GraphTemplateTests
    {
        [Fact]
        public void ACounterParameterNamesAFileOfTheAppOnly()
        {
            // The counter parameter defaults to "Cpu" and becomes a file name with ".rrd". A value
            // such as "../other/Memory" is cut to its last part, so the result is Memory.rrd
            // inside the app's folder.
            var template = new ExitGames.Counter.Service.Graphs.GraphTemplate("DEF:v={$counter:Cpu}:value:AVERAGE");
            Assert.Equal("DEF:v=Cpu.rrd:value:AVERAGE", template.GetDashBoardCommand("app", new System.Collections.Specialized.NameValueCollection()));
            Assert.Equal("DEF:v=Memory.rrd:value:AVERAGE", template.GetDashBoardCommand("app", new System.Collections.Specialized.NameValueCollection { { "counter", "../other/Memory" } }));
        }
    }

    public class DashboardSettingsTests
    {
        [Fact]
        public void LogsBadWebIpWebPortAndImageUpdateInterval()
        {
            // An invalid IP, a port with a letter and a word as interval. Each is logged, and the
            // service still goes on to open its counter receiver.
            using (var service = new DashboardService("<add key=\"WebIp\" value=\"300.1.1\" /><add key=\"WebPort\" value=\"80a\" /><add key=\"ImageUpdateInterval\" value=\"often\" />"))
            {
                var log = service.Log;
                Assert.Contains("Failed to parse application setting WebIp. The value 300.1.1 is no valid IP address.", log);
                Assert.Contains("Failed to parse application setting WebPort. The value 80a is not a valid number.", log);
                Assert.Contains("Failed to parse application setting ImageUpdateInterval. The value often is not a valid number.", log);
                Assert.Contains("Receiving counter samples", log);
            }
        }
    }
}
