// Stand-in for the Local Message Gateway (an outside Windows service): the server. It hosts the three
// contracts with BasicHttpBinding on localhost over the folder store <data>/LMQ/ (see README,
// "Message gateway stand-in"):
//   LocalData/LocalGatewayDataset.xml                  client configurations and the worker-services flag
//   Queues/<QueueId>_<Base>/<MessageId>.xml + .content a message: its MessageDescription and its bytes
//   Log/MessageGatewayLogEntry/<yyyyMMdd>.xmllog       the log entries
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Dorrinex.Service.MessageGateway.Contract;

namespace Dorrinex.Service.MessageGateway
{
    /// <summary>The gateway hosted in this process (used by Program.Main and by the tests).</summary>
    public class GatewayHost : IDisposable
    {
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();

        public MessageGatewayService Service { get; }
        public string BaseAddress { get; }

        private GatewayHost(string dataFolder)
        {
            BaseAddress = ConfigurationManager.AppSettings["BaseAddress"] ?? "http://localhost:8730/";
            Service = new MessageGatewayService(dataFolder);
            try
            {
                // Mono: one host and one binding object per contract; in one host, a request to a
                // path that has another endpoint's path as prefix goes astray ("MessageGateway",
                // "MessageGatewayManagement"), and a shared binding leaves all but one unanswered.
                Open<IMessageGateway>("MessageGateway");
                Open<IClientConfiguration>("ClientConfiguration");
                Open<IMessageGatewayManagement>("MessageGatewayManagement");

                // On Mono an endpoint answers its first request only after a few seconds: call
                // each once, so that the gateway is ready when Start returns.
                Call<IMessageGateway>("MessageGateway", c => c.IsAlive());
                Call<IClientConfiguration>("ClientConfiguration", c => c.GetConfigurations());
                Call<IMessageGatewayManagement>("MessageGatewayManagement", c => c.AreWorkerServicesEnabled());
            }
            catch
            {
                _hosts.ForEach(h => h.Abort());
                throw;
            }
        }

        private static BasicHttpBinding Binding() => new BasicHttpBinding
        {
            MaxReceivedMessageSize = int.MaxValue,
            MaxBufferSize = int.MaxValue,
            ReaderQuotas = XmlDictionaryReaderQuotas.Max
        };

        private Uri Address(string path) => new Uri(new Uri(BaseAddress), path);

        private void Open<T>(string path)
        {
            var host = new ServiceHost(Service, Address(path));
            _hosts.Add(host);
            host.AddServiceEndpoint(typeof(T), Binding(), "");
            host.Open();
        }

        private void Call<T>(string path, Action<T> call)
        {
            var factory = new ChannelFactory<T>(Binding(), new EndpointAddress(Address(path)));
            call(factory.CreateChannel());
            factory.Close();
        }

        /// <summary>Reads the store under <paramref name="dataFolder"/>/LMQ and opens the endpoints.</summary>
        public static GatewayHost Start(string dataFolder) => new GatewayHost(dataFolder);

        public void Stop()
        {
            foreach (var host in _hosts)
            {
                if (host.State == CommunicationState.Opened)
                    host.Close();
                else
                    host.Abort();
            }
        }

        public void Dispose() => Stop();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false)]
    public class MessageGatewayService : IMessageGateway, IClientConfiguration, IMessageGatewayManagement
    {
        private static readonly string[] QueueBases = { "In", "ImmediateIn", "FailedIn", "Out", "ImmediateOut", "FailedOut" };

        private readonly object _sync = new object();
        private readonly string _datasetPath;
        private readonly string _queuesPath;
        private readonly string _logPath;
        private readonly HashSet<string> _locks = new HashSet<string>();
        private List<ClientConfiguration> _configurations = new List<ClientConfiguration>();

        /// <summary>Content above this many bytes is large (App.config "LargeMessageContentSize").</summary>
        public long LargeMessageContentSize { get; set; }

        public MessageGatewayService(string dataFolder)
        {
            var root = Path.Combine(Path.GetFullPath(dataFolder), "LMQ");
            _datasetPath = Path.Combine(root, "LocalData", "LocalGatewayDataset.xml");
            _queuesPath = Path.Combine(root, "Queues");
            _logPath = Path.Combine(root, "Log", "MessageGatewayLogEntry");
            LargeMessageContentSize = long.TryParse(ConfigurationManager.AppSettings["LargeMessageContentSize"], out var size)
                ? size : 4 * 1024 * 1024;
            Load();
        }

        // ---- store ----

        /// <summary>Reads the client configurations and creates their queue folders; drops all locks.</summary>
        private void Load()
        {
            var configurations = new List<ClientConfiguration>();
            if (File.Exists(_datasetPath))
            {
                foreach (var e in XDocument.Load(_datasetPath).Root.Elements("ClientConfiguration"))
                {
                    configurations.Add(new ClientConfiguration
                    {
                        Id1 = Guid.Parse((string)e.Element("OrganizationId")),
                        Id2 = Guid.Parse((string)e.Element("KanzleiId")),
                        QueueId = Guid.Parse((string)e.Element("QueueId")),
                        ApplicationData = (string)e.Element("ApplicationData") ?? "",
                        ClientType = (string)e.Element("ClientType") ?? "",
                        Url = (string)e.Element("Url") ?? ""
                    });
                }
            }
            foreach (var c in configurations)
                foreach (var b in QueueBases)
                    Directory.CreateDirectory(Path.Combine(_queuesPath, c.QueueId + "_" + b));
            _configurations = configurations;
            _locks.Clear();
        }

        /// <summary>"&lt;QueueId&gt;_&lt;Base&gt;" with the base in its proper case; anything else is an error.</summary>
        private static string CheckQueueName(string queueName, out Guid queueId, out string queueBase)
        {
            var i = queueName?.IndexOf('_') ?? -1;
            queueBase = i < 0 ? null : QueueBases.FirstOrDefault(b => string.Equals(b, queueName.Substring(i + 1), StringComparison.OrdinalIgnoreCase));
            if (i < 0 || !Guid.TryParse(queueName.Substring(0, i), out queueId) || queueBase == null)
                throw new ArgumentException($"Not a queue name: '{queueName}' (expected <QueueId>_<{string.Join("|", QueueBases)}>)");
            return queueId + "_" + queueBase;
        }

        private string QueueFolder(string queueName) => Path.Combine(_queuesPath, CheckQueueName(queueName, out _, out _));

        /// <summary>A message id names files in the store: it must be a plain file name.</summary>
        private static string CheckMessageId(string messageId)
        {
            if (string.IsNullOrEmpty(messageId) || messageId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || messageId.Contains(".."))
                throw new ArgumentException($"Not a message id: '{messageId}'");
            return messageId;
        }

        private string MessagePath(string queueName, string messageId, string extension) =>
            Path.Combine(QueueFolder(queueName), CheckMessageId(messageId) + extension);

        private bool Exists(string queueName, string messageId) =>
            File.Exists(MessagePath(queueName, messageId, ".xml")) && File.Exists(MessagePath(queueName, messageId, ".content"));

        private static string LockKey(string queueName, string messageId) => CheckQueueName(queueName, out _, out _) + "/" + messageId;

        private static readonly DataContractSerializer DescriptionSerializer = new DataContractSerializer(typeof(MessageDescription));
        private static readonly DataContractSerializer LogEntrySerializer = new DataContractSerializer(typeof(MessageLogEntry));

        private static MessageDescription ReadDescription(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var description = (MessageDescription)DescriptionSerializer.ReadObject(stream);
                if (string.IsNullOrEmpty(description.MessageId))
                    description.MessageId = Path.GetFileNameWithoutExtension(path);
                return description;
            }
        }

        private void WriteMessage(string queueName, MessageDescription description, byte[] content)
        {
            Directory.CreateDirectory(QueueFolder(queueName));
            // The content first: a message is there once its description is.
            File.WriteAllBytes(MessagePath(queueName, description.MessageId, ".content"), content);
            using (var stream = File.Create(MessagePath(queueName, description.MessageId, ".xml")))
                DescriptionSerializer.WriteObject(stream, description);
        }

        private void AppendLog(string queueName, string messageId, LogVerbosity verbosity, MessageStatus? status, string handlerName, string text)
        {
            var entry = new MessageLogEntry
            {
                Timestamp = DateTime.Now, QueueName = queueName, MessageId = messageId, Verbosity = verbosity,
                Status = status, HandlerName = handlerName, Text = text
            };
            Directory.CreateDirectory(_logPath);
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment };
            using (var file = new StreamWriter(Path.Combine(_logPath, DateTime.Now.ToString("yyyyMMdd") + ".xmllog"), true, new UTF8Encoding(false)))
            {
                using (var writer = XmlWriter.Create(file, settings))
                    LogEntrySerializer.WriteObject(writer, entry);
                file.WriteLine();
            }
        }

        private IEnumerable<MessageLogEntry> ReadLog()
        {
            if (!Directory.Exists(_logPath))
                yield break;
            var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
            foreach (var path in Directory.GetFiles(_logPath, "*.xmllog").OrderBy(p => p, StringComparer.Ordinal))
            {
                using (var reader = XmlReader.Create(path, settings))
                {
                    while (reader.MoveToContent() == XmlNodeType.Element)
                        yield return (MessageLogEntry)LogEntrySerializer.ReadObject(reader);
                }
            }
        }

        // ---- IMessageGateway ----

        public bool IsAlive() => true;

        public MessageDescription[] GetMessages(string queueName)
        {
            lock (_sync)
            {
                var folder = QueueFolder(queueName);
                if (!Directory.Exists(folder))
                    return new MessageDescription[0];
                var messages = new List<MessageDescription>();
                foreach (var path in Directory.GetFiles(folder, "*.xml"))
                {
                    if (!File.Exists(Path.ChangeExtension(path, ".content")))
                        continue;
                    try
                    {
                        messages.Add(ReadDescription(path));
                    }
                    catch (Exception e) when (e is SerializationException || e is XmlException || e is IOException)
                    {
                        // Still being written, or not a description: it is not a message (yet).
                        Console.Error.WriteLine($"Skipped {path}: {e.Message}");
                    }
                }
                return messages.OrderBy(m => m.CreationDate).ToArray();
            }
        }

        public MessageQueueStatistics[] GetQueueStatistics(string queueName)
        {
            lock (_sync)
            {
                var folder = QueueFolder(queueName);
                if (!Directory.Exists(folder))
                    return new MessageQueueStatistics[0];
                var messages = GetMessages(queueName);
                return new[]
                {
                    new MessageQueueStatistics
                    {
                        QueueName = CheckQueueName(queueName, out _, out _),
                        MessageCount = messages.Length,
                        OldestMessage = messages.Length == 0 ? (DateTime?)null : messages.Min(m => m.CreationDate),
                        NewestMessage = messages.Length == 0 ? (DateTime?)null : messages.Max(m => m.CreationDate),
                        QueueCreation = Directory.GetCreationTime(folder)
                    }
                };
            }
        }

        public bool LockMessage(string queueName, string messageId)
        {
            lock (_sync)
                return Exists(queueName, messageId) && _locks.Add(LockKey(queueName, messageId));
        }

        public bool UnlockMessage(string queueName, string messageId)
        {
            lock (_sync)
            {
                _locks.Remove(LockKey(queueName, messageId));
                return true;
            }
        }

        public MessageDescription GetMessageDescription(string queueName, string messageId)
        {
            lock (_sync)
                return Exists(queueName, messageId) ? ReadDescription(MessagePath(queueName, messageId, ".xml")) : null;
        }

        public byte[] GetMessageContent(string queueName, string messageId)
        {
            lock (_sync)
                return Exists(queueName, messageId) ? File.ReadAllBytes(MessagePath(queueName, messageId, ".content")) : null;
        }

        public bool HasLargeMessageContent(MessageDescription description)
        {
            lock (_sync)
            {
                var path = Directory.Exists(_queuesPath)
                    ? Directory.EnumerateFiles(_queuesPath, CheckMessageId(description.MessageId) + ".content", SearchOption.AllDirectories).FirstOrDefault()
                    : null;
                return path != null && new FileInfo(path).Length > LargeMessageContentSize;
            }
        }

        public bool DeleteMessage(string queueName, string messageId)
        {
            lock (_sync)
            {
                var xml = MessagePath(queueName, messageId, ".xml");
                var content = MessagePath(queueName, messageId, ".content");
                var existed = File.Exists(xml);
                File.Delete(xml);
                File.Delete(content);
                _locks.Remove(LockKey(queueName, messageId));
                return existed;
            }
        }

        /// <summary>Logs the status; status 2 (failed) moves the message to the Failed queue of its side.</summary>
        public bool SetMessageStatus(string queueName, string messageId, int status, string info)
        {
            lock (_sync)
            {
                if (!Exists(queueName, messageId))
                    return false;
                AppendLog(queueName, messageId, LogVerbosity.Status, (MessageStatus)status, null, info);
                if (status == (int)MessageStatus.Failed)
                {
                    CheckQueueName(queueName, out var queueId, out var queueBase);
                    var failedQueue = queueId + (queueBase.EndsWith("In") ? "_FailedIn" : "_FailedOut");
                    Directory.CreateDirectory(QueueFolder(failedQueue));
                    foreach (var extension in new[] { ".content", ".xml" })
                    {
                        var target = MessagePath(failedQueue, messageId, extension);
                        if (target == MessagePath(queueName, messageId, extension))
                            continue;
                        File.Delete(target);
                        File.Move(MessagePath(queueName, messageId, extension), target);
                    }
                    _locks.Remove(LockKey(queueName, messageId));
                }
                return true;
            }
        }

        public bool WriteMessageLogEntry(string queueName, string messageId, LogVerbosity verbosity, string text)
        {
            lock (_sync)
                AppendLog(queueName, messageId, verbosity, null, null, text);
            return true;
        }

        public bool CreateLogEntry(string queueName, string messageId, LogVerbosity verbosity, MessageStatus status, string handlerName, string info)
        {
            lock (_sync)
                AppendLog(queueName, messageId, verbosity, status, handlerName, info);
            return true;
        }

        public MessageLogEntry[] GetMessageLogEntries(string queueName, string messageId, LogVerbosity verbosity)
        {
            lock (_sync)
                return ReadLog().Where(e => e.QueueName == queueName && e.MessageId == messageId && e.Verbosity == verbosity).ToArray();
        }

        /// <summary>Puts a message into the queue; a new id and the current time where they are missing.</summary>
        public bool CreateMessage(string queueName, MessageDescription description, byte[] content)
        {
            if (string.IsNullOrEmpty(description.MessageId))
                description.MessageId = Guid.NewGuid().ToString();
            if (description.CreationDate == default(DateTime))
                description.CreationDate = DateTime.Now;
            lock (_sync)
                WriteMessage(queueName, description, content ?? new byte[0]);
            return true;
        }

        /// <summary>A "localerror" message about the given one, in the Out queue of the same QueueId.</summary>
        public bool CreateLocalErrorMessage(string faultedQueueName, MessageDescription description, string userErrorText, string technicalErrorText)
        {
            CheckQueueName(faultedQueueName, out var queueId, out _);
            var content = new XElement("LocalError",
                new XElement("OriginalMessageType", description.MessageType ?? ""),
                new XElement("OriginalDescription", description.Description ?? ""),
                new XElement("OriginalCreationDate", description.CreationDate.ToString("o")),
                new XElement("UserErrorText", userErrorText ?? ""),
                new XElement("TechnicalErrorText", technicalErrorText ?? ""));
            var error = new MessageDescription
            {
                MessageId = Guid.NewGuid().ToString(),
                MessageType = "localerror",
                Description = userErrorText,
                MIMEType = "text/xml",
                NetworkMemberId = description.NetworkMemberId,
                OrganizationId = description.OrganizationId,
                ReceiverNetworkMemberId = description.ReceiverNetworkMemberId,
                OriginalMessageId = description.MessageId,
                CreationDate = DateTime.Now
            };
            return CreateMessage(queueId + "_Out", error, Encoding.UTF8.GetBytes(content.ToString()));
        }

        // ---- IClientConfiguration ----

        public ClientConfiguration[] GetConfigurations()
        {
            lock (_sync)
                return _configurations.ToArray();
        }

        public string GetQueueName(Guid id1, Guid id2, string queueBase)
        {
            lock (_sync)
            {
                var configuration = _configurations.FirstOrDefault(c => c.Id1 == id1 && c.Id2 == id2)
                    ?? throw new ArgumentException($"No client configuration for OrganizationId {id1}, KanzleiId {id2}");
                return CheckQueueName(configuration.QueueId + "_" + queueBase, out _, out _);
            }
        }

        // ---- IMessageGatewayManagement ----

        public void Restart()
        {
            lock (_sync)
                Load();
        }

        public void DisableWorkerServices() => SetWorkerServicesEnabled(false);

        public void EnableWorkerServices() => SetWorkerServicesEnabled(true);

        /// <summary>The dataset's WorkerServicesEnabled; true when it does not say.</summary>
        public bool AreWorkerServicesEnabled()
        {
            lock (_sync)
                return !File.Exists(_datasetPath) || (bool?)XDocument.Load(_datasetPath).Root.Element("WorkerServicesEnabled") != false;
        }

        private void SetWorkerServicesEnabled(bool enabled)
        {
            lock (_sync)
            {
                var dataset = File.Exists(_datasetPath) ? XDocument.Load(_datasetPath) : new XDocument(new XElement("LocalGatewayDataset"));
                dataset.Root.SetElementValue("WorkerServicesEnabled", enabled);
                Directory.CreateDirectory(Path.GetDirectoryName(_datasetPath));
                dataset.Save(_datasetPath);
            }
        }
    }
}
