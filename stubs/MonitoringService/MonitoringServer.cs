// Stand-in for the monitoring REST service (outside). Under its data folder:
//   commands\*.json        commands a user queues ({"Name": ..., "Parameters": [...]}, optional
//                          "CommandId", optional "InstanceId" to aim at one instance); each is handed
//                          out once, then moved to commands\sent\<CommandId>.json
//   status\<InstanceId>.json                  the last status report of each instance
//   results\<CommandId>_<time>.json           each command result
//   info\<time>.json                          each info call
//   uploads\<InstanceId>\<type>               each upload, named by its type
// Any other path is answered by GET with the file of that name under the data folder.
// Any Basic authorization header is accepted.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MonitoringService
{
    public class MonitoringServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _commandLock = new object();

        public string DataFolder { get; }

        public MonitoringServer(string prefix, string dataFolder)
        {
            DataFolder = dataFolder;
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "commands"));
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string operation = request.Url.Segments.Last().Trim('/').ToLowerInvariant();
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.PathAndQuery}");
                if (request.HttpMethod == "GET")
                {
                    ServeFile(request.Url.AbsolutePath, response);
                    return;
                }

                byte[] body;
                using (var memory = new MemoryStream())
                {
                    request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                string text = Encoding.UTF8.GetString(body);
                string stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");

                switch (operation)
                {
                    case "status":
                        var status = Parse(text);
                        string instanceId = (string)status["InstanceId"];
                        status["Commands"] = TakeCommands(instanceId);
                        Save(Path.Combine("status", instanceId + ".json"), status.ToString());
                        Answer(response, status);
                        break;
                    case "commandfetch":
                        string fetchId = (string)Parse(text);
                        Answer(response, new JObject { ["InstanceId"] = fetchId, ["Commands"] = TakeCommands(fetchId) });
                        break;
                    case "commandresult":
                        var result = Parse(text);
                        Save(Path.Combine("results", $"{result["CommandId"]}_{stamp}.json"), result.ToString());
                        Console.WriteLine($"  result {result["CommandId"]}: code {result["ResultCode"]}, {result["Content"]}");
                        Answer(response, result);
                        break;
                    case "info":
                        var info = Parse(text);
                        Save(Path.Combine("info", stamp + ".json"), info.ToString());
                        Answer(response, info);
                        break;
                    case "upload":
                        string uploadId = Path.GetFileName(request.QueryString["instanceId"] ?? "");
                        string type = Path.GetFileName(request.QueryString["type"] ?? "");
                        if (uploadId.Length == 0 || type.Length == 0)
                        {
                            response.StatusCode = 400;
                            break;
                        }
                        string uploaded = Save(Path.Combine("uploads", uploadId, type), body);
                        Console.WriteLine($"  stored {body.Length} bytes in {uploaded}");
                        break;
                    default:
                        response.StatusCode = 404;
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>Hands out the queued commands for this instance once, each with a CommandId.</summary>
        private JArray TakeCommands(string instanceId)
        {
            var commands = new JArray();
            lock (_commandLock)
            {
                string folder = Path.Combine(DataFolder, "commands");
                foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                {
                    var command = Parse(File.ReadAllText(file));
                    string target = (string)command["InstanceId"];
                    if (!string.IsNullOrEmpty(target) && !string.Equals(target, instanceId, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (command["CommandId"] == null)
                        command["CommandId"] = Guid.NewGuid().ToString();
                    Save(Path.Combine("commands", "sent", command["CommandId"] + ".json"), command.ToString());
                    File.Delete(file);
                    Console.WriteLine($"  handing out {command["Name"]} ({command["CommandId"]}) to {instanceId}");
                    commands.Add(command);
                }
            }
            return commands;
        }

        private void ServeFile(string urlPath, HttpListenerResponse response)
        {
            string root = Path.GetFullPath(DataFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(urlPath).TrimStart('/')));
            if (!path.StartsWith(root, StringComparison.Ordinal) || !File.Exists(path))
            {
                response.StatusCode = 404;
                return;
            }
            byte[] bytes = File.ReadAllBytes(path);
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        private static void Answer(HttpListenerResponse response, JToken json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private string Save(string relativePath, string text)
        {
            return Save(relativePath, Encoding.UTF8.GetBytes(text));
        }

        private string Save(string relativePath, byte[] bytes)
        {
            string path = Path.Combine(DataFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
