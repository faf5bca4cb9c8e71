/*
 * Runs QueueWorker passes against a gateway and one client whose "Db" store exists, and checks the
 * results in three places: the store folders the handlers write, the files left in the client's
 * queues, and the message log. QueueWorkerContext is a class fixture, so the gateway, the client,
 * its queues and the store are shared by every test in the class. Assertions therefore filter by
 * message id. Each test's constructor resets the large-message threshold and reinitializes
 * RepetitionManager, because individual tests change both. A pass is started the way a timer would
 * start it, and the test blocks until the BackgroundWorker completes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Dorrinex.Service.MessageGateway.Contract;
using SELBENOR.ApplicationServer.ExeHost;
using SELBENOR.ApplicationServer.ExeHost.PortalProcessing;
using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals;
using SELBENOR.ServiceContract.Common;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The gateway stand-in with one client whose data folder (the store) exists.</summary>
    public sealed class QueueWorkerContext : IDisposable
    {
        /// <summary>
        /// One unique temp root per fixture, shared by all tests of the class.
        /// </summary>
        public readonly string DataRoot = Path.Combine(Path.GetTempPath(), "as-" + Guid.NewGuid().ToString("N"));
        public readonly ClientConfiguration Client;
        public readonly GatewayFixture Gateway;

        public QueueWorkerContext()
        {
            // The folder must exist before the client is built, or the client's data folder would
            // not resolve to an existing store.
            Directory.CreateDirectory(Path.Combine(DataRoot, "Db"));
            // "root|Db" splits into logical path DataRoot and database name Db, which gives the
            // Store path below.
            Client = GatewayFixture.Client(DataRoot + "|Db");
            Gateway = new GatewayFixture(Client);
        }

        /// <summary>
        /// Handlers write to Store/operation/message id, which is where the tests look.
        /// </summary>
        public string Store => Path.Combine(DataRoot, "Db");
        /// <summary>
        /// Queue names are derived from the client plus a base such as "In", "ImmediateIn" or
        /// "FailedIn".
        /// </summary>
        public string Queue(string queueBase) => GatewayFixture.QueueName(Client, queueBase);

        public void Dispose()
        {
            Gateway.Dispose();
            Directory.Delete(DataRoot, true);
        }
    }

    public class QueueWorkerTests : IClassFixture<QueueWorkerContext>
    {
        /// <summary>
        /// Static, so every message in every test carries the same organization, member and
        /// receiver id.
        /// </summary>
        static readonly string Org = Guid.NewGuid().ToString();
        readonly QueueWorkerContext _ctx;

        public QueueWorkerTests(QueueWorkerContext ctx)
        {
            _ctx = ctx;
            // Reset in each test because the " large" case lowers it to 10 bytes: 4 * 1024 * 1024
            // = 4,194,304.
            _ctx.Gateway.Host.Service.LargeMessageContentSize = 4 * 1024 * 1024;
            // Set, and the repetition manager reinitialized with 30000, before any pass runs. The
            // retry tests below work through this manager.
            Program.Initialized = true;
            RepetitionManager.Initialize(30000);
        }

        /// <summary>
        /// Maps each message type to the operation folder its handler writes. Some types share a
        /// handler: "Kasse Rueck Buchungen" and "generic" both go to ProcessPortalDaten, and both
        /// CPM types go to ProcessCPMSyncRequest. "documentstack large" is the same message as
        /// "documentstack" but is read through the large-message path.
        /// </summary>
        [Theory]
        [InlineData("Kasse Report", "ProcessKassenbuchReport")]
        [InlineData("Kasse Rueck Buchungen", "ProcessPortalDaten")]
        [InlineData("generic", "ProcessPortalDaten")]
        [InlineData("Calendar", "ProcessPortalTermin")]
        [InlineData("MailExchange", "ProcessPortalnachricht")]
        [InlineData("MarketPlaceResponse", "ProcessMarketplaceResponseMessage")]
        [InlineData("SocialNetwork", "ProcessLoginDokument")]
        [InlineData("rueck_socialnetwork", "ProcessPortalBenutzerSynchronisation")]
        [InlineData("Rueck Dorrinex Lohn", "ProcessDategoMessageLohn")]
        [InlineData("Rueck Dorrinex Steuerbescheid", "ProcessDategoMessage")]
        [InlineData("PayrollData", "ProcessPayrollMessage")]
        [InlineData("Finanz_Manager_Rueck", "ProcessFinanzmanagerMessage")]
        [InlineData("localerror", "ProcessLocalError")]
        [InlineData("rueck_OnPremiseRecall", "ProcessOnPremiseRecall")]
        [InlineData("CommunicationEvent", "ProcessCommunicationEvent")]
        [InlineData("out document uploads", "ProcessDocumentUploadEvent")]
        [InlineData("DigitalTaxFileEvent", "ProcessDigitalTaxFileEvent")]
        [InlineData("UndeliveredMailResponse", "ProcessUndeliveredMailResponseEvent")]
        [InlineData("SignatureNotification", "ProcessSignatureNotificationEvent")]
        [InlineData("SignatureSignerNotification", "ProcessSignatureSignerNotificationEvent")]
        [InlineData("OrganizationDetailsUpdate", "ProcessOrganizationDetailsUpdate")]
        [InlineData("invoice_response", "ProcessInvoiceResponse")]
        [InlineData("CpmSyncRequest", "ProcessCPMSyncRequest")]
        [InlineData("cpm.response.error", "ProcessCPMSyncRequest")]
        [InlineData("documentstack", "ProcessBelegstapel")]
        [InlineData("documentstack large", "ProcessBelegstapel")]
        [InlineData("InvoiceDetail", "ProcessOneClickAppsFakturaDaten")]
        [InlineData("BuyerInvoicing", "ProcessBuyerInvoicing")]
        [InlineData("rueck_printfaktura", "ProcessDruckdienstleisterFakturaDaten")]
        public void EachHandlerStoresItsMessageAndTheMessageIsDeleted(string messageType, string operation)
        {
            // The gzipped data set is longer than 10 bytes, so lowering the threshold forces the
            // large path. The value stays in effect until the next test's constructor resets it.
            if (messageType.EndsWith(" large"))
            {
                messageType = messageType.Replace(" large", "");
                _ctx.Gateway.Host.Service.LargeMessageContentSize = 10; // read through a content file
            }
            // Types without a switch case in Message use the default userdata and the small XML
            // content.
            var description = Put("In", Message(messageType, out var content), content);

            RunPass();

            // The message id is assigned by the gateway on put, which is why it is read from the
            // returned description.
            var stored = Path.Combine(_ctx.Store, operation, description.MessageId);
            Assert.True(Directory.Exists(stored), stored);
            if (messageType == "Calendar") // one call per appointment, each one kept
            {
                // Each appointment gets its own metadata file, matched by the "metadata*.xml"
                // pattern. The two ids come from the Calendar case in Message.
                var metadata = Directory.GetFiles(stored, "metadata*.xml").Select(File.ReadAllText).ToArray();
                Assert.Equal(2, metadata.Length);
                Assert.Contains(metadata, m => m.Contains(">a1<"));
                Assert.Contains(metadata, m => m.Contains(">a2<"));
            }
            if (messageType == "rueck_printfaktura") // the handler's temp file is gone once the copy is stored
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), Path.GetFileName(Assert.Single(Directory.GetFiles(stored, "*.tmp"))))));
            // Queue files are named after the message id, so no file with that prefix means the
            // message was deleted.
            Assert.DoesNotContain(_ctx.Gateway.QueueFiles(_ctx.Queue("In")), f => f.StartsWith(description.MessageId));
            // Log merges entries from In and ImmediateIn, so the queue used for the put does not
            // matter.
            Assert.Contains(Log(description, LogVerbosity.Status), e => e.Status == MessageStatus.Successfull);
        }

        [Fact]
        public void FailedMessageGoesToFailedInWithItsErrorText()
        {
            // "2026-03" replaces the default month "03.2026". The handler cannot parse it, and the
            // test expects FormatException in the logged error text.
            var description = Put("ImmediateIn", Message("Kasse Report", out var content, "2026-03"), content);

            RunPass();

            // Both the content file and the description file move to FailedIn, compared in the
            // order QueueFiles returns them.
            Assert.Equal(new[] { description.MessageId + ".content", description.MessageId + ".xml" },
                _ctx.Gateway.QueueFiles(_ctx.Queue("FailedIn")).Where(f => f.StartsWith(description.MessageId)));
            Assert.Contains(Log(description, LogVerbosity.Diagnostic),
                e => e.Status == MessageStatus.Failed && e.Text.Contains("FormatException"));
        }

        [Fact]
        public void RetriedMessageStaysPendingAndGoesToFailedInOnceItsTimeIsUp()
        {
            // An empty calendar leaves the handler's result at Retry.
            var description = Put("In", new MessageDescription { MessageType = "Calendar" }, Encoding.UTF8.GetBytes("<Calendar />"));
            // With a zero maximum interval, the retry time is already up at the second pass.
            RepetitionItem.SetMaxRepetitionInterval(TimeSpan.Zero);

            // First pass: the message stays in In, and the log records a Pending entry that
            // announces a retry in one minute.
            RunPass();
            Assert.Contains(_ctx.Gateway.QueueFiles(_ctx.Queue("In")), f => f == description.MessageId + ".xml");
            Assert.Contains(Log(description, LogVerbosity.Status), e => e.Status == MessageStatus.Pending && e.Text.StartsWith("QueueWorker: Retry in 1 Min."));

            // Second pass: the retry time has run out, so the message is moved to FailedIn instead
            // of being retried again.
            RunPass();
            Assert.Contains(_ctx.Gateway.QueueFiles(_ctx.Queue("FailedIn")), f => f == description.MessageId + ".xml");
        }

        /// <summary>
        /// Case 1: no handler accepts the type. Case 2: a Kasse Report whose retry entry is ten
        /// minutes away, so it is not due yet.
        /// </summary>
        [Theory]
        [InlineData("no handler's type", false)]
        [InlineData("Kasse Report", true)]
        public void MessageStaysUntouchedWhenNoHandlerClaimsItOrItsRetryIsNotDue(string messageType, bool retryLater)
        {
            var description = Put("In", Message(messageType, out var content), content);
            if (retryLater)
                RepetitionManager.Instance.Add(description.MessageId, TimeSpan.FromMinutes(10));

            RunPass();

            Assert.Contains(_ctx.Gateway.QueueFiles(_ctx.Queue("In")), f => f == description.MessageId + ".content");
            Assert.False(Directory.Exists(Path.Combine(_ctx.Store, "ProcessKassenbuchReport", description.MessageId)));
            // The deferral text is logged only when a retry entry holds the message back, not when
            // no handler claims it.
            Assert.Equal(retryLater, Log(description, LogVerbosity.Status).Any(e => e.Text == "Verarbeitung wird zurückgestellt."));
            // LockMessage succeeds only if the pass released its lock. The message is then deleted
            // so it does not linger in the shared In queue for later tests.
            Assert.True(_ctx.Gateway.Host.Service.LockMessage(_ctx.Queue("In"), description.MessageId)); // unlocked
            _ctx.Gateway.Host.Service.DeleteMessage(_ctx.Queue("In"), description.MessageId);
        }

        [Fact]
        public void InitializationChecksPassForTheConfiguredClient()
        {
            // WorkerOnDoWork is called directly and synchronously with null sender and arguments,
            // bypassing any background thread.
            var worker = new InitializationWorker(_ctx.Client.Id1.ToString());

            worker.WorkerOnDoWork(null, null);

            Assert.Equal(InitializationResultType.Successfull, worker.Result);
        }

        [Fact]
        public void ProgramEndsWithExitCode70WhenTheClientsDataFolderIsMissing()
        {
            // A second client whose data folder "Missing" does not exist. It is written to the
            // dataset together with the fixture's client, so both stay configured, and a restart
            // makes the gateway load them.
            var client = GatewayFixture.Client(_ctx.DataRoot + "|Missing");
            _ctx.Gateway.WriteDataset(new[] { _ctx.Client, client });
            _ctx.Gateway.Host.Service.Restart();
            var description = _ctx.Gateway.PutMessage(GatewayFixture.QueueName(client, "In"), Message("generic", out var content), content);

            using (var server = ApplicationServerTests.Start("/id:" + client.Id1, "/sdnport:8744"))
            {
                // Standard output is drained on a separate task so a full pipe cannot block the
                // server process before it exits.
                Task.Run(() => server.StandardOutput.ReadToEnd());
                Assert.True(server.WaitForExit(120000));
                Assert.Equal(70, server.ExitCode);
            }
            // The message is still in the In queue, so the server did not process it before
            // exiting.
            Assert.Contains(_ctx.Gateway.QueueFiles(GatewayFixture.QueueName(client, "In")), f => f == description.MessageId + ".xml");
        }

        [Fact]
        public void RepairableExceptionSetsTheRetryIntervalAndTheStateOutlivesARestart()
        {
            // A repairable exception carrying 5 makes Update store a duration of 5 for this
            // message.
            var message = new LMGMessage(Guid.NewGuid().ToString());
            message.Exceptions.Add(new SELBENORRepairableMessageException("busy", 5));
            RepetitionManager.Instance.Update(message);
            Assert.Equal(5, RepetitionManager.Instance.GetDuration(message.MessageId));

            // Terminate and Initialize check that the retry entry survives a restart of the
            // manager.
            RepetitionManager.Terminate();
            RepetitionManager.Initialize(30000);

            // The retry is not due yet, and CanExecute reports through haveRetryContext that an
            // entry exists.
            Assert.False(RepetitionManager.Instance.CanExecute(message.MessageId, out var haveRetryContext));
            Assert.True(haveRetryContext);
            // A successful result counts one retry and clears the entry, after which the message
            // may run and no retry context remains.
            message.HandlerResult = HandlerResultType.Successfull;
            RepetitionManager.Instance.Update(message);
            Assert.Equal(1, message.NumberRetries);
            Assert.True(RepetitionManager.Instance.CanExecute(message.MessageId, out haveRetryContext));
            Assert.False(haveRetryContext);
            // Terminated here; the next test's constructor initializes the manager again.
            RepetitionManager.Terminate();
        }

        MessageDescription Put(string queueBase, MessageDescription description, byte[] content) =>
            _ctx.Gateway.PutMessage(_ctx.Queue(queueBase), description, content);

        MessageLogEntry[] Log(MessageDescription d, LogVerbosity verbosity) =>
            _ctx.Gateway.Host.Service.GetMessageLogEntries(_ctx.Queue("In"), d.MessageId, verbosity)
                .Concat(_ctx.Gateway.Host.Service.GetMessageLogEntries(_ctx.Queue("ImmediateIn"), d.MessageId, verbosity)).ToArray();

        /// <summary>One pass of the worker over ImmediateIn and In, as Program's timer starts it.</summary>
        void RunPass()
        {
            // QueueWorker exposes no completion signal, so its private BackgroundWorker is read by
            // reflection. The handler is attached before Start so the completion cannot be missed.
            // An exception thrown in DoWork surfaces as e.Error and fails the test.
            var worker = new QueueWorker(_ctx.Client.Id1.ToString());
            var background = (BackgroundWorker)typeof(QueueWorker).GetField("_worker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(worker);
            var done = new ManualResetEventSlim();
            Exception error = null;
            background.RunWorkerCompleted += (s, e) => { error = e.Error; done.Set(); };
            Assert.True(worker.Start());
            Assert.True(done.Wait(60000));
            Assert.Null(error);
        }

        /// <summary>A message of the type in the form its handler reads.</summary>
        static MessageDescription Message(string type, out byte[] content, string buchungsmonat = "03.2026")
        {
            // The defaults give every id as Org, text/xml content, and a unique original message
            // id. The switch replaces userdata or content only for types whose handler reads
            // something specific.
            var d = new MessageDescription
            {
                MessageType = type, MIMEType = "text/xml", OrganizationId = Org, NetworkMemberId = Org, ReceiverNetworkMemberId = Org,
                OriginalMessageId = Guid.NewGuid().ToString(), Description = "Test"
            };
            content = Encoding.UTF8.GetBytes("<content>Test</content>");
            switch (type)
            {
                case "Kasse Report":
                case "Kasse Rueck Buchungen":
                    d.UserDataXml = $"<userdata><Beschreibung>Kasse</Beschreibung><Buchungsmonat>{buchungsmonat}</Buchungsmonat><filename>k.pdf</filename></userdata>";
                    // Kasse Report keeps "Test", while the return-booking type gets a Guid
                    // followed by " 1/1".
                    d.Description = type == "Kasse Report" ? "Test" : Guid.NewGuid() + " 1/1";
                    break;
                case "generic":
                    d.UserDataXml = $"<userdata><id>{Guid.NewGuid()}</id><subject>Betreff</subject><createdon>2026-03-01</createdon></userdata>";
                    break;
                case "Calendar":
                    // Two appointments, a1 and a2, lead to the two metadata files checked in the
                    // test.
                    content = Xml(new Calendar { appointment = new[] { "a1", "a2" }.Select(id => new CalendarAppointment { operation = "Create", id = id, memberId = Org, subject = "Termin" }).ToArray() });
                    break;
                case "MailExchange":
                    var member = new memberInfo { id = Org, organizationId = Org };
                    // The serialized message is packed as the single zip entry content.xml.
                    content = Zip("content.xml", Xml(new MailExchange { message = new[] { new MailExchangeMessage { id = Guid.NewGuid().ToString(), subject = "s", body = "b", sender = member, recipient = new[] { member } } } }));
                    break;
                case "MarketPlaceResponse":
                    content = Xml(new MarketPlace { Task = "install", App = new MarketPlaceApp { Name = "App" }, Receiver = new MarketPlaceReceiver { OrganizationId = Org, MemberId = Org } });
                    break;
                case "SocialNetwork":
                    d.UserDataXml = $"<SocialNetwork><logindata id=\"{Org}\" externalkey=\"k\" type=\"client_postmaster\" /></SocialNetwork>";
                    break;
                case "rueck_socialnetwork":
                    content = Encoding.UTF8.GetBytes($"<socialnetwork><organization id=\"{Org}\"><user id=\"{Org}\" operation=\"insert\" type=\"client_employee\" name1=\"N\" /></organization></socialnetwork>");
                    break;
                case "Rueck Dorrinex Steuerbescheid":
                    d.MIMEType = "application/pdf";
                    d.UserDataXml = $"<userdata><MeldungId>{Guid.NewGuid()}</MeldungId><Bescheiddatum>20260301</Bescheiddatum></userdata>";
                    break;
                case "PayrollData":
                    d.UserDataXml = $"<userdata><organizationid>{Org}</organizationid><messagesubtype>lohn</messagesubtype></userdata>";
                    break;
                case "localerror":
                    content = Encoding.UTF8.GetBytes("<localerror><OriginalMessageType>generic</OriginalMessageType><UserErrorText>Fehler</UserErrorText></localerror>");
                    break;
                case "CommunicationEvent":
                case "CpmSyncRequest":
                    content = Zip("content.xml", content);
                    break;
                case "OrganizationDetailsUpdate":
                    // This handler reads JSON rather than XML.
                    content = Encoding.UTF8.GetBytes($"{{\"Id\":\"{Org}\",\"ClientName\":\"Mandant\"}}");
                    break;
                case "invoice_response":
                    content = Zip("index.json", Encoding.UTF8.GetBytes("{\"invoice\":\"R-1\"}"));
                    break;
                case "documentstack":
                    // A one-row table with the columns the document stack handler reads. The data
                    // set is written as XML through GZip. Disposing the GZip stream flushes its
                    // trailer and closes the memory stream, and ToArray still works on a closed
                    // MemoryStream.
                    var table = new DataTable("Table");
                    foreach (var column in new[] { "I_Stack", "I_Organization", "StackDate", "CreatedOn", "Title", "DocumentType" })
                        table.Columns.Add(column);
                    table.Rows.Add(Guid.NewGuid().ToString(), Org, "2026-03-01", "2026-03-02", "Stapel", "1");
                    var set = new DataSet();
                    set.Tables.Add(table);
                    var zipped = new MemoryStream();
                    using (var gzip = new GZipStream(zipped, CompressionMode.Compress))
                        set.WriteXml(gzip);
                    content = zipped.ToArray();
                    break;
            }
            return d;
        }

        static byte[] Xml<T>(T value)
        {
            var stream = new MemoryStream();
            // XmlSerializer writes the object with its default root and namespaces.
            new XmlSerializer(typeof(T)).Serialize(stream, value);
            return stream.ToArray();
        }

        static byte[] Zip(string entryName, byte[] entry)
        {
            var stream = new MemoryStream();
            // Builds a zip with one entry in memory and saves it to the stream, which is then
            // returned as bytes.
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry(entryName, entry);
                zip.Save(stream);
            }
            return stream.ToArray();
        }
    }
}
