using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Dorrinex.Service.MessageGateway;
using Dorrinex.Service.MessageGateway.Contract;

namespace Backend.Tests
{
    /// <summary>
    /// The message gateway stand-in hosted in the test process on port 8730 over a fresh temp data
    /// folder; the clients reach it through the endpoints LocalWin, SelfClientConfig and
    /// SelfMessageGatewayManagement of this assembly's App.config (Backend.Tests.dll.config).
    /// </summary>
    public sealed class GatewayFixture : IDisposable
    {
        public string DataFolder { get; }
        public GatewayHost Host { get; }

        public GatewayFixture() : this(new ClientConfiguration[0]) { }

        public GatewayFixture(params ClientConfiguration[] clients)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "gw-" + Guid.NewGuid().ToString("N"));
            WriteDataset(clients);
            // Other test runs on this machine may hold the port for a while: wait for it.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    Host = GatewayHost.Start(DataFolder);
                    break;
                }
                catch (Exception e) when (tries < 60 && (e is AddressAlreadyInUseException || e is HttpListenerException
                                                         || e.InnerException is HttpListenerException || e is System.Net.Sockets.SocketException))
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>A client configuration with new ids.</summary>
        public static ClientConfiguration Client(string applicationData = "", string clientType = "DORRINEX") =>
            new ClientConfiguration
            {
                Id1 = Guid.NewGuid(), Id2 = Guid.NewGuid(), QueueId = Guid.NewGuid(),
                ApplicationData = applicationData, ClientType = clientType, Url = "http://localhost/"
            };

        public static string QueueName(ClientConfiguration client, string queueBase) => client.QueueId + "_" + queueBase;

        /// <summary>Writes LMQ/LocalData/LocalGatewayDataset.xml; a running gateway reads it on Restart.</summary>
        public void WriteDataset(ClientConfiguration[] clients, bool workerServicesEnabled = true)
        {
            var path = Path.Combine(DataFolder, "LMQ", "LocalData", "LocalGatewayDataset.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XElement("LocalGatewayDataset",
                new XElement("WorkerServicesEnabled", workerServicesEnabled),
                clients.Select(c => new XElement("ClientConfiguration",
                    new XElement("OrganizationId", c.Id1), new XElement("KanzleiId", c.Id2), new XElement("QueueId", c.QueueId),
                    new XElement("ApplicationData", c.ApplicationData), new XElement("ClientType", c.ClientType),
                    new XElement("Url", c.Url)))).Save(path);
        }

        /// <summary>
        /// Puts a message into a queue folder as the portal does: &lt;MessageId&gt;.content, then
        /// &lt;MessageId&gt;.xml. A missing MessageId and CreationDate are filled in.
        /// </summary>
        public MessageDescription PutMessage(string queueName, MessageDescription description, byte[] content)
        {
            description.MessageId = description.MessageId ?? Guid.NewGuid().ToString();
            if (description.CreationDate == default(DateTime))
                description.CreationDate = DateTime.Now;
            var folder = Path.Combine(DataFolder, "LMQ", "Queues", queueName);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, description.MessageId + ".content"), content);
            using (var stream = File.Create(Path.Combine(folder, description.MessageId + ".xml")))
                new DataContractSerializer(typeof(MessageDescription)).WriteObject(stream, description);
            return description;
        }

        /// <summary>The file names in a queue folder, sorted (empty when it does not exist).</summary>
        public string[] QueueFiles(string queueName)
        {
            var folder = Path.Combine(DataFolder, "LMQ", "Queues", queueName);
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
                : new string[0];
        }

        public void Dispose()
        {
            Host?.Stop();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
