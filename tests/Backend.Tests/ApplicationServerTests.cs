/*
 * Checks the application server host in two ways: its command-line parser and password validator
 * are called directly, and the exe is started as a separate mono process whose behaviour is
 * observed. For the process tests, Start launches the exe from the bin folder and ReadUntil reads
 * its output up to a marker line. The test then either sends HTTP requests with Send or ends the
 * program by writing a line to its standard input. The process tests rely on the fixed ports 8741
 * and 8742 being free, and one of them rewrites the shared exe config file and restores it
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IdentityModel.Tokens;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using SELBENOR.ApplicationServer.ExeHost;
using Xunit;

namespace Backend.Tests
{
    public class ApplicationServerTests
    {
        /// <summary>
        /// The exe, its config file and the Daten log folder are all expected in this folder, and
        /// Start runs the process with it as the working directory.
        /// </summary>
        static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        const string ControlService =
            "/services:ServiceControl.IServiceControl, ServiceControl.dll, control, ServiceControl.ServiceControlService, ServiceControl.dll, true, false";

        [Theory]
        [InlineData(new[] { "/id:42", "/clienttype=DORRINEX", "/appdata:\"/srv/data|Db1\"" }, "42|DORRINEX|/srv/data|Db1||")]
        [InlineData(new[] { "/ID:7", "/Services:a", "/services:b", "/SDNPORT:8741" }, "7|||8741|a;b")]
        [InlineData(new[] { "@args" }, "9|Tsenit|x y|8742|s1")]
        public void CommandLineAcceptsNamedValuesQuotesRepeatsAndArgumentFiles(string[] args, string expected)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "/id:9 /clienttype:Tsenit\n\"/appdata:x y\"\n@" + file + ".more");
            File.WriteAllText(file + ".more", "/sdnport:8742 /services:s1");
            var parsed = new Program.CommandLineArgs();

            Assert.True(parsed.ParseAndContinue(Array.ConvertAll(args, a => a == "@args" ? "@" + file : a)));
            Assert.Equal(expected, string.Join("|", parsed.OrganizationId, parsed.ClientType, parsed.ConfigurationAppData,
                parsed.SELBENORPort, string.Join(";", parsed.Services)));
            File.Delete(file);
            File.Delete(file + ".more");
        }

        [Theory]
        [InlineData("/unknown:1")]
        [InlineData("/id")]
        [InlineData("id:1")]
        [InlineData("@/no/such/file")]
        public void CommandLineRejectsUnknownAndMalformedArguments(string arg)
        {
            // Each bad argument follows a valid /id:1, so the false result comes from the bad
            // argument. These are an unknown name, a name with no value, a missing leading slash
            // and an argument file that does not exist.
            Assert.False(new Program.CommandLineArgs().ParseAndContinue(new[] { "/id:1", arg }));
        }

        [Fact]
        public void PasswordValidatorAcceptsOnlyTheConfiguredUser()
        {
            var validator = new SELBENORPwdValidator();

            // Validate returns normally for the one pair the test treats as configured. It throws
            // SecurityTokenException when only the user name or only the password differs.
            validator.Validate("service", "secret");
            Assert.Throws<SecurityTokenException>(() => validator.Validate("service", "wrong"));
            Assert.Throws<SecurityTokenException>(() => validator.Validate("other", "secret"));
        }

        [Fact]
        public void MalformedArgumentEndsTheProgramAfterTheUsage()
        {
            using (var server = Start("/bogus:1"))
            {
                // The output is read to its end before the wait, so the usage text must already be
                // written when the process exits.
                Assert.Contains("/sdnport", server.StandardOutput.ReadToEnd());
                Assert.True(server.WaitForExit(30000));
                Assert.Equal(255, server.ExitCode); // -1 as the system reports it
            }
        }

        [Fact]
        public void PublishedServiceAnswersWithCorsHeadersAndItsCloseActionEndsTheProgram()
        {
            // A fresh GUID as the id makes the endpoint path and the log file names unique to this
            // run, so the cleanup below deletes only this run's files.
            var id = Guid.NewGuid().ToString();
            using (var server = Start("/id:" + id, "/sdnport:8741", ControlService))
            {
                var output = ReadUntil(server, "The service is ready at");
                Assert.Contains($"Published Service endpoint: /{id}/control", output);

                // Send adds an Origin header, which makes this a CORS preflight. The answer must
                // be 200 and carry the allow-origin and allow-methods headers.
                var preflight = Send("OPTIONS", $"http://localhost:8741/{id}/control/execute/close");
                Assert.Equal(HttpStatusCode.OK, preflight.StatusCode);
                Assert.Equal("*", preflight.Headers["Access-Control-Allow-Origin"]);
                Assert.Contains("GET", preflight.Headers["Access-Control-Allow-Methods"]);

                // A second action within 3 s of the first is carried out too.
                Send("GET", $"http://localhost:8741/{id}/control/execute/hello").Close();
                var close = Send("GET", $"http://localhost:8741/{id}/control/execute/close");
                Assert.Equal("*", close.Headers["Access-Control-Allow-Origin"]);
                // The close action answers with JSON holding "Accepted":true. The program then
                // exits with 11, which tells it apart from the 10 that Enter gives.
                Assert.Contains("\"Accepted\":true", new StreamReader(close.GetResponseStream()).ReadToEnd());

                Assert.True(server.WaitForExit(30000));
                Assert.Equal(11, server.ExitCode);
            }

            var logs = Path.Combine(BinDir, "Daten", "0", "0", "Logs", "SELBENOR-Processing");
            var defaultLog = Path.Combine(logs, $"SELBENOR.ApplicationServer.ExeHost_Default_{id}.xml");
            Assert.Contains("StopAllServices", File.ReadAllText(defaultLog));
            foreach (var file in Directory.GetFiles(logs, $"*_{id}.*"))
                File.Delete(file);
        }

        [Theory]
        [InlineData(null, "30")]
        [InlineData("/services:ServiceControl.NoSuchContract, ServiceControl.dll, control, ServiceControl.ServiceControlService, ServiceControl.dll, true, false", "30")] // skipped
        [InlineData(null, "30 s")] // no number: the default interval
        public void EnterEndsTheProgramWithExitCode10(string argument, string workerTimerInterval)
        {
            // The Replace matches only the exact text value="30" for WorkerTimerInterval, so any
            // other config leaves the file unchanged. The finally restores the original text even
            // when an assertion fails.
            var config = Path.Combine(BinDir, "SELBENOR.ApplicationServer.ExeHost.exe.config");
            var configText = File.ReadAllText(config);
            File.WriteAllText(config, configText.Replace("key=\"WorkerTimerInterval\" value=\"30\"", $"key=\"WorkerTimerInterval\" value=\"{workerTimerInterval}\""));
            try
            {
                using (var server = argument == null ? Start("/sdnport:8742") : Start("/sdnport:8742", argument))
                {
                    // Writing the empty line only after the prompt appears makes sure the Enter
                    // reaches a program that has finished starting.
                    ReadUntil(server, "Press <ENTER>");
                    server.StandardInput.WriteLine();
                    Assert.True(server.WaitForExit(30000));
                    Assert.Equal(10, server.ExitCode);
                }
            }
            finally
            {
                File.WriteAllText(config, configText);
            }
        }

        /// <summary>The program as a user starts it: mono, MONO_IOMAP=all, in its folder, input kept open.</summary>
        internal static Process Start(params string[] args)
        {
            // Each argument is wrapped in double quotes, so values with spaces or commas, such as
            // ControlService, arrive as a single argument.
            var info = new ProcessStartInfo("mono", "SELBENOR.ApplicationServer.ExeHost.exe " +
                                                    string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                WorkingDirectory = BinDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all lets mono resolve file paths without regard to case or backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        static string ReadUntil(Process process, string text)
        {
            // Reading happens on a task so that the 120 s Wait can bound a process that never
            // prints the text. The returned string holds every line read, up to and including the
            // matching one.
            var read = Task.Run(() =>
            {
                var all = "";
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    all += line + "\n";
                    if (line.Contains(text)) return all;
                }
                return all;
            });
            // If the wait times out, or the output ends without the text, the process is killed.
            // The exception then carries whatever was read, provided the task has finished.
            if (!read.Wait(120000) || !read.Result.Contains(text))
            {
                process.Kill();
                throw new Exception("no \"" + text + "\" in the output:\n" + (read.IsCompleted ? read.Result : ""));
            }
            // After the marker line, the rest of the output is drained in the background so the
            // child never blocks on a full output pipe.
            Task.Run(() => process.StandardOutput.ReadToEnd());
            return read.Result;
        }

        static HttpWebResponse Send(string method, string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // With KeepAlive off, every request opens its own connection. GetResponse throws
            // WebException on an error status, so such a status ends the test at this call.
            request.KeepAlive = false;
            request.Headers["Origin"] = "http://example.org";
            return (HttpWebResponse)request.GetResponse();
        }
    }
}
