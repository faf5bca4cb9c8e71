/*
 * Runs the monitoring plug-in end to end. MonitoringPluginFixture creates a GatewayFixture with
 * one client and a MonitoringServer serving a local URL from a folder. It copies the built
 * worker-service host and scheduler support tool into a temp root, edits their configs and starts
 * the host under mono as a child process. Tests talk to the host only through the monitoring
 * folder: a command JSON dropped into "commands" is answered by files named "<id>_*.json" in
 * "results", alongside "status" and "uploads". One fixture serves the whole test class, so files,
 * dataset flags and the host process carry over between tests. A few tests call plug-in types
 * directly in this process.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Dorrinex.Service.MessageGateway.Contract;
using Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model;
using MonitoringService;
using Newtonsoft.Json.Linq;
using Xunit;
using LMGSettings = Dorrinex.WorkerService.Monitoring.LMGMonitoring.Settings;
using PluginSettings = Dorrinex.WorkerService.Monitoring.LMGMonitoring.Properties.Settings;

namespace Backend.Tests
{
    /// <summary>
    /// The plug-in as the worker-service host example runs it (in its own process, since the plug-in
    /// needs an entry assembly), against the gateway stand-in and the monitoring stand-in hosted here.
    /// </summary>
    public sealed class MonitoringPluginFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Client already exists when the
        /// constructor builds Gateway with it.
        /// </summary>
        public readonly ClientConfiguration Client = GatewayFixture.Client();
        public readonly GatewayFixture Gateway;
        /// <summary>
        /// Not readonly: StartMonitoring replaces it, and one test disposes it and starts a new
        /// one.
        /// </summary>
        public MonitoringServer Monitoring;
        /// <summary>
        /// A new GUID per fixture keeps parallel or leftover runs apart; Dispose deletes the whole
        /// tree.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "lmgmon-" + Guid.NewGuid().ToString("N"));
        public string HostFolder => Path.Combine(Root, "host");
        public string MonitoringFolder => Path.Combine(Root, "monitoring");
        public string SchedulerFolder => Path.Combine(Root, "scheduler");
        public string DataFolder => Gateway.DataFolder;
        /// <summary>
        /// Appended from the process's output-reading thread, so every reader locks on it.
        /// </summary>
        public readonly StringBuilder HostOutput = new StringBuilder();
        public Process Host;

        public MonitoringPluginFixture()
        {
            Gateway = new GatewayFixture(Client);
            StartMonitoring();

            // Four levels up from the test's bin folder: ".../tests/Backend.Tests/bin/Debug/"
            // climbs through bin, Backend.Tests and tests to the repository root.
            string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            // Copy takes only top-level .dll, .exe and .config files and never overwrites, which
            // holds because Root is always new.
            Copy(Path.Combine(repo, "examples", "WorkerServiceHost", "bin", "Debug"), HostFolder);
            Copy(Path.Combine(repo, "stubs", "SchedulerSupportTool", "bin", "Debug"), SchedulerFolder);
            // The scheduler tool is pointed at the gateway's data folder, the same folder the host
            // receives on its command line.
            SetAppSetting(Path.Combine(SchedulerFolder, "SchedulerSupportTool.exe.config"), "SchedulerDataPath", DataFolder);

            // A run every second, a command fetch every second, the status report at the start.
            var config = XDocument.Load(HostConfig);
            foreach (var setting in config.Descendants("setting"))
            {
                var value = setting.Element("value");
                switch ((string)setting.Attribute("name"))
                {
                    case "WorkerTimer": value.Value = "1"; break;
                    case "CommandFetchSeconds": value.Value = "1"; break;
                    case "LMGMonitoringInterval": value.Value = "3600"; break;
                }
            }
            config.Save(HostConfig);
            StartHost();
        }

        public void StartMonitoring()
        {
            // Another run on this machine may hold the port for a while: wait for it.
            for (int tries = 0; ; tries++)
            {
                Monitoring = new MonitoringServer("http://localhost:8731/", MonitoringFolder);
                try
                {
                    Monitoring.Start();
                    break;
                }
                catch (Exception e) when (tries < 60 && (e is System.Net.Sockets.SocketException || e is System.Net.HttpListenerException))
                {
                    Monitoring.Dispose();
                    Thread.Sleep(1000);
                }
            }
        }

        public string HostConfig => Path.Combine(HostFolder, "WorkerServiceHost.exe.config");

        public void StartHost()
        {
            // The host gets the scheduler folder and the data folder as quoted arguments. Standard
            // input is redirected so Dispose can send it a line, and standard output so HostOutput
            // can collect it.
            var start = new ProcessStartInfo("mono", $"WorkerServiceHost.exe \"{SchedulerFolder}\" \"{DataFolder}\"")
            {
                WorkingDirectory = HostFolder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // MONO_IOMAP=all lets Mono resolve paths case-insensitively and with either slash.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Host = new Process { StartInfo = start };
            // At end of stream e.Data is null, and AppendLine(null) then adds only a line break.
            Host.OutputDataReceived += (s, e) => { lock (HostOutput) HostOutput.AppendLine(e.Data); };
            Host.Start();
            Host.BeginOutputReadLine();
        }

        /// <summary>Queues a command at the monitoring stand-in and waits for its first result.</summary>
        public JObject Run(string name, params string[] parameters)
        {
            var id = Guid.NewGuid();
            // The command is written straight into "commands" under its own id, the same form that
            // RemoveMessages and Kill write by hand.
            File.WriteAllText(Path.Combine(MonitoringFolder, "commands", id + ".json"),
                Command(id, name, parameters));
            // First returns the earliest result by file name; later results for the same command
            // stay on disk for WaitForResults.
            return WaitForResults(id, 1).First();
        }

        /// <summary>A command as the monitoring service stand-in reads it from its commands folder.</summary>
        public static string Command(Guid id, string name, params string[] parameters) =>
            new JObject { ["CommandId"] = id, ["Name"] = name, ["Parameters"] = new JArray(parameters) }.ToString();

        public List<JObject> WaitForResults(Guid commandId, int count)
        {
            string results = Path.Combine(MonitoringFolder, "results");
            // Polls 300 times at 100 ms, about 30 s. Files are sorted ordinally, so results[1] is
            // the second by name. Once count is reached every match is returned, possibly more
            // than count.
            for (int i = 0; i < 300; i++)
            {
                var files = Directory.Exists(results) ? Directory.GetFiles(results, commandId + "_*.json").OrderBy(f => f).ToList() : new List<string>();
                if (files.Count >= count)
                    return files.Select(f => JObject.Parse(File.ReadAllText(f))).ToList();
                Thread.Sleep(100);
            }
            // The host's output so far is appended, so a timeout shows what the host logged.
            throw new TimeoutException($"no result for {commandId}; host output:\n{HostOutput}");
        }

        /// <summary>
        /// Content holds a second JSON document. Its "result" token is returned as text, which is
        /// the raw string for a string value and formatted JSON for an array.
        /// </summary>
        public static string Result(JObject result) => JObject.Parse((string)result["Content"])["result"].ToString();

        public void Dispose()
        {
            // The fixture relies on one line on standard input ending the host. If the host is
            // still running after 10 s it is killed, so Monitoring and Gateway are never disposed
            // under a live host.
            if (!Host.HasExited)
            {
                Host.StandardInput.WriteLine();
                if (!Host.WaitForExit(10000))
                    Host.Kill();
            }
            Monitoring.Dispose();
            Gateway.Dispose();
            // An IOException during cleanup is ignored, so a file still held open does not fail
            // the run.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            // The extension check is case-sensitive, so ".DLL" files are not copied.
            foreach (var file in Directory.GetFiles(from).Where(f => new[] { ".dll", ".exe", ".config" }.Contains(Path.GetExtension(f))))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }

        private static void SetAppSetting(string configFile, string key, string value)
        {
            var config = XDocument.Load(configFile);
            // Single requires exactly one add element with that key; the value attribute is
            // replaced in place.
            config.Descendants("add").Single(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
            config.Save(configFile);
        }
    }

    /// <summary>
    /// xUnit builds this fixture once for the class and runs the class's tests one after another,
    /// so each test sees the state the previous ones left.
    /// </summary>
    public class MonitoringPluginTests : IClassFixture<MonitoringPluginFixture>
    {
        private readonly MonitoringPluginFixture _f;

        public MonitoringPluginTests(MonitoringPluginFixture fixture)
        {
            _f = fixture;
            // The Kill test leaves the host ended, so every later test's constructor starts it
            // again first.
            if (_f.Host.HasExited)
                _f.StartHost();
        }

        [Fact]
        public void TheStatusReportReachesTheMonitoringService()
        {
            string path = Path.Combine(_f.MonitoringFolder, "status", "11111111-1111-1111-1111-111111111111.json");
            // Polls the status file for up to about 30 s. The file is read even if it never
            // appeared, in which case the read throws.
            for (int i = 0; i < 300 && !File.Exists(path); i++)
                Thread.Sleep(100);

            var status = JObject.Parse(File.ReadAllText(path));
            Assert.Equal("developermode", (string)status["LicenseInfo"]);
            Assert.Equal(1, (int)status["CallbackInterval"]);
            // Properties echo the settings the fixture wrote into the host config.
            Assert.Equal("1", (string)status["Properties"]["CommandFetchSeconds"]);
            Assert.Equal("3600", (string)status["Properties"]["LMGMonitoringInterval"]);
            Assert.Equal(Environment.MachineName, (string)status["ComputerInfo"]["MachineName"]);
        }

        [Fact]
        public void GatewayCommandsReachTheGateway()
        {
            string dataset = Path.Combine(_f.DataFolder, "LMQ", "LocalData", "LocalGatewayDataset.xml");
            // The raw element text is compared, so the expected values are the lowercase "true"
            // and "false" as written in the dataset.
            Func<string> enabled = () => XDocument.Load(dataset).Root.Element("WorkerServicesEnabled").Value;

            // The two names differ in case, so command lookup is expected to ignore case.
            Assert.Equal("OK", MonitoringPluginFixture.Result(_f.Run("LMGDisable")));
            Assert.Equal("false", enabled());
            Assert.Equal("OK", MonitoringPluginFixture.Result(_f.Run("lmgenable")));
            Assert.Equal("true", enabled());

            // The restart rereads the dataset; the next run reports the restart.
            var added = GatewayFixture.Client();
            _f.Gateway.WriteDataset(new[] { _f.Client, added });
            var restart = _f.Run("LMGRestart");
            Assert.Equal("OK", MonitoringPluginFixture.Result(restart));
            // The restart answers "OK" first, and the restarted host then adds a second result for
            // the same command. Asking for two results returns both, sorted by name.
            var results = _f.WaitForResults((Guid)restart["CommandId"], 2);
            Assert.Equal("restarted", MonitoringPluginFixture.Result(results[1]));
            Assert.False(File.Exists(Path.Combine(_f.HostFolder, "restart.txt")));
            // A queue folder for the added client shows the restarted gateway reread the dataset.
            Assert.Contains(added.QueueId.ToString(), string.Join(",", Directory.GetDirectories(Path.Combine(_f.DataFolder, "LMQ", "Queues"))));
        }

        [Fact]
        public void LogfilesAndTheDatasetAreUploaded()
        {
            string logs = Path.Combine(_f.DataFolder, "LMQ", "Log", "MessageGatewayLogEntry");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "20260101.xmllog"), "older");
            // The two logs differ in last-write time by a day; the expected upload is the one
            // written last.
            File.SetLastWriteTime(Path.Combine(logs, "20260101.xmllog"), DateTime.Now.AddDays(-1));
            File.WriteAllText(Path.Combine(logs, "20260102.xmllog"), "newest");
            string appLogs = Path.Combine(_f.DataFolder, "0", "0", "Logs", "SELBENOR-Processing");
            Directory.CreateDirectory(appLogs);
            File.WriteAllText(Path.Combine(appLogs, "SELBENOR.ApplicationServer.ExeHost_Default_1.xml"), "<log/>");
            string uploads = Path.Combine(_f.MonitoringFolder, "uploads", "11111111-1111-1111-1111-111111111111");

            // The upload is stored under the lowercased parameter name, here
            // "messagegatewaylogentry".
            _f.Run("LMGGetLogfile", "MessageGatewayLogEntry");
            Assert.Equal("newest", File.ReadAllText(Path.Combine(uploads, "messagegatewaylogentry")));

            _f.Run("LMGGetLogfile", "sst_zipall");
            // The zip's entry names are paths relative to the data folder with forward slashes,
            // covering both the gateway dataset and the application logs.
            using (var zip = ZipFile.OpenRead(Path.Combine(uploads, "sst_zipall")))
            {
                var entries = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains("LMQ/LocalData/LocalGatewayDataset.xml", entries);
                Assert.Contains("0/0/Logs/SELBENOR-Processing/SELBENOR.ApplicationServer.ExeHost_Default_1.xml", entries);
            }

            _f.Run("LMGGetFile", "LocalGatewayDataset");
            Assert.Equal(File.ReadAllText(Path.Combine(_f.DataFolder, "LMQ", "LocalData", "LocalGatewayDataset.xml")),
                File.ReadAllText(Path.Combine(uploads, "localgatewaydataset")));

            _f.Run("LMGGetLogfile", "nosuchlog");
            // An unknown log name uploads nothing; the refusal shows up only in the host's output.
            Assert.False(File.Exists(Path.Combine(uploads, "nosuchlog")));
            lock (_f.HostOutput)
                Assert.Contains("Unknown logfile param \"nosuchlog\"", _f.HostOutput.ToString());
        }

        /// <summary>
        /// Scope strings have the form "Kind[,argument]". The expected entries are keys of the
        /// files dictionary: Wildcard kinds without Recurse stay in the host folder, Recurse
        /// variants also cover "sub", AllConfigs includes the host's own .config, and
        /// AppConfigAndDirectory adds the configs of the named subfolder.
        /// </summary>
        [Theory]
        [InlineData("FullNames,a.ini", "a.ini")]
        [InlineData("WildCardFiles,*.ini", "a.ini")]
        [InlineData("WildCardFilesRecurse,*.ini", "a.ini", "sub/b.ini")]
        [InlineData("AllConfigs", "WorkerServiceHost.exe.config", "x.config")]
        [InlineData("AllConfigsRecurse", "WorkerServiceHost.exe.config", "sub/y.config", "x.config")]
        [InlineData("AppConfig", "WorkerServiceHost.exe.config")]
        [InlineData("AppConfigAndDirectory,sub", "WorkerServiceHost.exe.config", "sub/y.config")]
        [InlineData("LocalGatewayDataset", "dataset")]
        public void TextReplaceChangesTheFilesOfItsScope(string scope, params string[] expected)
        {
            string dataset = Path.Combine(_f.DataFolder, "LMQ", "LocalData", "LocalGatewayDataset.xml");
            // Every key except "dataset" is relative to the host folder; "sub/b.ini" keeps its
            // forward slash through Path.Combine.
            var files = new[] { "a.ini", "sub/b.ini", "x.config", "sub/y.config", "WorkerServiceHost.exe.config", "dataset" }
                .ToDictionary(n => n, n => n == "dataset" ? dataset : Path.Combine(_f.HostFolder, n));
            Directory.CreateDirectory(Path.Combine(_f.HostFolder, "sub"));
            foreach (var file in files.Values)
            {
                // Earlier cases share these files, so their "changed" comments are stripped before
                // a marker is appended. The sibling log is named without the last extension:
                // WorkerServiceHost.exe.config pairs with WorkerServiceHost.exe.replace.
                // File.Delete does not throw when that file is missing.
                string text = File.Exists(file) ? File.ReadAllText(file).Replace("<!-- changed -->", "") : "";
                File.WriteAllText(file, text + "<!-- marker -->");
                File.Delete(Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".replace"));
            }

            var result = _f.Run("ConfigChanger.TextReplace", scope, "<!-- marker -->", "<!-- changed -->");

            // The result is a JSON array of paths. They are normalised with GetFullPath and sorted
            // on both sides, so order and slash style do not matter.
            var changed = ((JArray)JObject.Parse((string)result["Content"])["result"]).Select(p => Path.GetFullPath((string)p)).ToList();
            Assert.Equal(expected.Select(n => Path.GetFullPath(files[n])).OrderBy(p => p), changed.OrderBy(p => p));
            foreach (var file in files)
            {
                Assert.Equal(expected.Contains(file.Key), File.ReadAllText(file.Value).Contains("<!-- changed -->"));
                // A file gets a .replace log exactly when it was changed.
                Assert.Equal(expected.Contains(file.Key), File.Exists(Path.Combine(Path.GetDirectoryName(file.Value), Path.GetFileNameWithoutExtension(file.Value) + ".replace")));
            }
        }

        [Fact]
        public void AnUnknownScopeFails()
        {
            var result = _f.Run("ConfigChanger.TextReplace", "NoSuchScope", "a", "b");

            // A failing command is answered with ResultCode 2 and a message in Content.
            Assert.Equal(2, (int)result["ResultCode"]);
            Assert.Contains("ConfigFileScope NoSuchScope not found", (string)result["Content"]);
        }

        [Fact]
        public void ReplaceVariantsChangeTheFileAndLogTheChange()
        {
            string file = Path.Combine(_f.HostFolder, "variants.config");
            File.WriteAllText(file, "<configuration><userSettings><S><setting name=\"N\"><value>1</value></setting></S></userSettings><!-- Color=Blue --></configuration>");

            // The replacement is inserted literally: "$Green" is kept as text, not read as a group
            // reference.
            _f.Run("ConfigChanger.TextReplaceIgnoreCase", "FullNames,variants.config", "color=blue", "Color=$Green");
            // The lowercase pattern must match "Color" for the expected result, so this replace is
            // expected to ignore case too. Group 1 captures "$Green", which turns "Color=$Green"
            // into "Shade=$Green".
            _f.Run("ConfigChanger.RegexReplace", "FullNames,variants.config", "color=(\\$\\w+)", "Shade=$1");
            // Sets the value of setting N under userSettings/S from 1 to 2.
            var setting = _f.Run("ConfigChanger.SettingReplace", "FullNames,variants.config", "userSettings", "S", "N", "2");

            var doc = XDocument.Load(file);
            Assert.Equal("2", doc.Descendants("value").Single().Value);
            Assert.Contains("Shade=$Green", doc.ToString());
            // Each replace appends a line of the form "kind:search=====replacement" in call order;
            // a setting change is logged as "section name=====value".
            Assert.Equal(new[] { "replace:color=blue=====Color=$Green", "regex:color=(\\$\\w+)=====Shade=$1", "setting:S N=====2" },
                File.ReadAllLines(Path.Combine(_f.HostFolder, "variants.replace")));
            Assert.Equal(Path.GetFullPath(file), Path.GetFullPath((string)JObject.Parse((string)setting["Content"])["result"][0]));
        }

        [Fact]
        public void DownloadedCommandPluginsRunAndABadHashIsRefused()
        {
            string plugins = Path.Combine(_f.MonitoringFolder, "plugins");
            Directory.CreateDirectory(plugins);
            string dll = Path.Combine(plugins, "Greeting.dll");
            // The assembly is compiled into the folder that the monitoring server serves under
            // /plugins/. Its MD5 is formatted as lowercase hex without dashes, the form the
            // download commands take.
            var compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = dll },
                "public class Greeting { public string Hello(string name) { return \"Hello \" + name; } }");
            Assert.False(compiled.Errors.HasErrors);
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(File.ReadAllBytes(dll))).Replace("-", "").ToLowerInvariant();
            string url = "http://localhost:8731/plugins/Greeting.dll";

            // A hash that does not match the file's MD5 is refused with ResultCode 2, and nothing
            // is written under General.
            var refused = _f.Run("PluginDownloader.GetGeneralPlugin", "General", "Greeting.dll", new string('0', 32), url);
            Assert.Equal(2, (int)refused["ResultCode"]);
            Assert.False(File.Exists(Path.Combine(_f.HostFolder, "General", "Greeting.dll")));

            var downloaded = _f.Run("PluginDownloader.GetCommandPlugin", "Greeting.dll", md5, url);
            Assert.Equal(Path.Combine(_f.HostFolder, "CommandPlugins", "Greeting.dll"), MonitoringPluginFixture.Result(downloaded));
            // The plug-in's method is called by "Class.Method", and the quoted argument reaches it
            // unchanged.
            Assert.Equal("Hello \"World\"", MonitoringPluginFixture.Result(_f.Run("Greeting.Hello", "\"World\"")));

            // A missing URL also fails with ResultCode 2 and leaves no file behind.
            var notFound = _f.Run("PluginDownloader.GetCommandPlugin", "Missing.dll", "", "http://localhost:8731/plugins/Missing.dll");
            Assert.Equal(2, (int)notFound["ResultCode"]);
            Assert.False(File.Exists(Path.Combine(_f.HostFolder, "CommandPlugins", "Missing.dll")));
        }

        [Fact]
        public void RemoveMessagesDeletesTheMatchingMessages()
        {
            string queue = GatewayFixture.QueueName(_f.Client, "FailedIn");
            // Only the first message can match: its type differs from "payment" only in case and
            // its date lies after the lower bound. The second has another type, and the third is
            // older than the bound.
            var match = _f.Gateway.PutMessage(queue, new MessageDescription { MessageType = "Payment", CreationDate = new DateTime(2026, 3, 1) }, new byte[1]);
            var otherType = _f.Gateway.PutMessage(queue, new MessageDescription { MessageType = "other", CreationDate = new DateTime(2026, 3, 1) }, new byte[1]);
            var tooOld = _f.Gateway.PutMessage(queue, new MessageDescription { MessageType = "payment", CreationDate = new DateTime(2025, 3, 1) }, new byte[1]);

            // All go out in one batch, so one QueueCommands runs the failing calls, then the correct one.
            // A bound that is no date here deletes nothing.
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            string[] queueNames = { "FailedIn", "NoSuchQueue", "FailedIn" };
            string[] fromDates = { "31.12.2025", "2026-01-01", "2026-01-01" };
            for (int i = 0; i < 3; i++)
                File.WriteAllText(Path.Combine(_f.MonitoringFolder, i + ".json"),
                    MonitoringPluginFixture.Command(ids[i], "QueueCommands.RemoveMessages", queueNames[i], fromDates[i], "", "payment,x"));
            for (int i = 0; i < 3; i++)
                File.Move(Path.Combine(_f.MonitoringFolder, i + ".json"), Path.Combine(_f.MonitoringFolder, "commands", i + ".json"));

            // Both failing calls answer "-0": the first has an unusable bound, the second names a
            // queue that does not exist. The valid call reports one deleted message.
            Assert.Equal("-0", MonitoringPluginFixture.Result(_f.WaitForResults(ids[0], 1)[0]));
            Assert.Equal("-0", MonitoringPluginFixture.Result(_f.WaitForResults(ids[1], 1)[0]));
            Assert.Equal("1", MonitoringPluginFixture.Result(_f.WaitForResults(ids[2], 1)[0]));
            // Queue files are named "<MessageId>.xml", so the checks look for those names.
            var left = _f.Gateway.QueueFiles(queue);
            Assert.DoesNotContain(match.MessageId + ".xml", left);
            Assert.Contains(otherType.MessageId + ".xml", left);
            Assert.Contains(tooOld.MessageId + ".xml", left);
        }

        [Fact]
        public void KillEndsTheHostAndTheRestartIsReported()
        {
            var id = Guid.NewGuid();
            // Kill is written by hand rather than through Run, since the result only comes after
            // the host has ended and been started again.
            File.WriteAllText(Path.Combine(_f.MonitoringFolder, "commands", id + ".json"),
                MonitoringPluginFixture.Command(id, "InternalCommands.Kill", ""));

            Assert.True(_f.Host.WaitForExit(30000));
            // Exit code 1 and the later "restarted" result show the kill was the command's doing,
            // not a crash.
            Assert.Equal(1, _f.Host.ExitCode);
            _f.StartHost();
            Assert.Equal("restarted", MonitoringPluginFixture.Result(_f.WaitForResults(id, 1)[0]));
        }

        [Fact]
        public void RunsDoNotOverlapAndRepliesWithoutContentAreNoError()
        {
            File.WriteAllText(Path.Combine(_f.HostFolder, "restart.txt"), Guid.NewGuid().ToString());
            int outputBefore;
            // The current length marks where this test's output begins, so older output cannot
            // fail the final check.
            lock (_f.HostOutput)
                outputBefore = _f.HostOutput.Length;
            int open = 0, most = 0, calls = 0;
            var counter = new object();
            // The normal server must release the port so a bare HttpListener can answer slowly in
            // its place; finally restarts it in every case.
            _f.Monitoring.Dispose();
            try
            {
                // Each call is answered after 2 s with no content, while the host starts a run every second.
                using (var slow = new HttpListener())
                {
                    slow.Prefixes.Add("http://localhost:8731/");
                    slow.Start();
                    // For 8 s every request is held 2 s on a pool thread and then closed without
                    // content. The host starts a run each second, so overlapping runs would raise
                    // open to 2.
                    var end = DateTime.Now.AddSeconds(8);
                    while (DateTime.Now < end)
                    {
                        var next = slow.BeginGetContext(null, null);
                        // If no request arrives before the deadline, the loop ends.
                        if (!next.AsyncWaitHandle.WaitOne(end - DateTime.Now))
                            break;
                        var context = slow.EndGetContext(next);
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            // calls counts requests and most records the peak of requests open at
                            // once; both change only under the counter lock.
                            lock (counter) { calls++; most = Math.Max(most, ++open); }
                            Thread.Sleep(2000);
                            lock (counter) open--;
                            // The response may already be unusable once the listener has stopped,
                            // so errors here are ignored.
                            try { context.Response.Close(); } catch (Exception) { }
                        });
                    }
                    // Waiting 2.5 s lets handlers still holding a request finish before the
                    // listener is disposed.
                    Thread.Sleep(2500);
                }
            }
            finally
            {
                _f.StartMonitoring();
            }

            Assert.True(calls >= 2);
            // At least two calls with a peak of one means the runs were serialised, not merely too
            // few to overlap.
            Assert.Equal(1, most);
            lock (_f.HostOutput)
                Assert.DoesNotContain("NullReferenceException", _f.HostOutput.ToString().Substring(outputBefore));
        }

        [Fact]
        public void AnUnknownCommandIsNotFound()
        {
            // An unknown command answers ResultCode 1, unlike the 2 of a command that fails.
            Assert.Equal(1, (int)_f.Run("No.Such", "")["ResultCode"]);
        }

        [Theory]
        [InlineData("29", false)]
        [InlineData("30", true)]
        [InlineData("172800", true)]
        [InlineData("172801", false)]
        [InlineData("1e3", false)]
        [InlineData("100", false)]
        public void SetIntervalTakesWholeSecondsFrom30To172800(string value, bool taken)
        {
            // Starting from 100 gives each case a known value. The bounds are 30 and 172800 (2 ×
            // 86400) seconds, so 29 and 172801 are refused, and so is "1e3" as no whole number.
            // For "100", which is in range but already set, no change event is expected.
            LMGSettings.SetInterval("100");
            long changedTo = 0;
            LMGSettings.IntervalChangedHandler handler = interval => changedTo = interval;
            LMGSettings.IntervalChanged += handler;
            try
            {
                LMGSettings.SetInterval(value);
            }
            finally
            {
                // The static event outlives the test, so the handler is always removed, even when
                // SetInterval throws.
                LMGSettings.IntervalChanged -= handler;
            }

            Assert.Equal(taken ? long.Parse(value) : 0, changedTo);
            Assert.Equal(taken ? int.Parse(value) : 100, PluginSettings.Default.LMGMonitoringInterval);
        }

        [Fact]
        public void OutsideDeveloperModeTheStatusCarriesTheGatewaysConfigurationsQueuesAndState()
        {
            _f.Gateway.PutMessage(GatewayFixture.QueueName(_f.Client, "Out"), new MessageDescription { MessageType = "t" }, new byte[1]);
            bool developerMode = PluginSettings.Default.DeveloperMode;
            // PluginSettings.Default is shared across the process, so the old developer mode is
            // restored in finally.
            PluginSettings.Default.DeveloperMode = false;
            try
            {
                var configs = ClientConfig.Create();
                var queues = Queue.Create(configs);
                // The constructor and AreWorkerServicesEnabled are non-public, so both are reached
                // by reflection; the method returns a nullable bool.
                var status = (IntegrationServiceConfiguration)Activator.CreateInstance(typeof(IntegrationServiceConfiguration), true);
                var enabled = (bool?)typeof(IntegrationServiceConfiguration).GetMethod("AreWorkerServicesEnabled", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(status, null);

                var config = Assert.Single(configs, c => c.QueueId == _f.Client.QueueId);
                // Gateway client configurations are expected to map to this client type.
                Assert.Equal(ClientConfig.ClientTypeEnum.DORRINEX, config.ClientType);
                Assert.Equal(1, queues.Single(q => q.Name == GatewayFixture.QueueName(_f.Client, "Out")).MessageCount);
                // The client is expected to own exactly six queues, all named with its QueueId as
                // prefix.
                Assert.Equal(6, queues.Count(q => q.Name.StartsWith(_f.Client.QueueId.ToString())));
                Assert.True(enabled);
            }
            finally
            {
                PluginSettings.Default.DeveloperMode = developerMode;
            }
        }
    }
}
