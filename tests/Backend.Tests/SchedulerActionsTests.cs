/*
 * Runs the payment upload and feature activation scheduler actions against a library that knows
 * only client 1001. The tests then read back what was put into the client's Out queue. Each test
 * creates its own GatewayFixture, so the Out queue starts empty and is disposed afterwards. Run
 * passes "Key=Value" entries as the ExportBeschreibung multi-value property and executes the
 * action synchronously. Failures are not thrown but collected in the action's Errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.App.Global.SELBENORDatenExport;
using Common.Foundation.Global.ConnectSELBENOR;
using Dorrinex.Service.MessageGateway.Contract;
using Dorrinex.Service.MessageGateway.LegacyClient;
using ProtoBuf;
using Xunit;

namespace Backend.Tests
{
    /// <summary>001's scheduler actions, run as the scheduler host runs them, uploading through the gateway stand-in.</summary>
    public class SchedulerActionsTests
    {
        /// <summary>
        /// Resolves only number 1001 as a non-Kanzlei Mandant and returns null for anything else;
        /// the 4711 cases rely on this.
        /// </summary>
        class Library : IBOLibrary
        {
            public Mandant GetMandant(uint mandantNr, bool isKanzlei) =>
                mandantNr == 1001 && !isKanzlei ? new Mandant(1001, false) : null;
        }

        /// <summary>
        /// Returns the same action so callers can inspect its Errors after Execute.
        /// </summary>
        static SchedulerAction Run(SchedulerAction action, params string[] entries)
        {
            action.Properties["ExportBeschreibung"] = new ActionProperty
            {
                Type = ActionProperty.ValueType.MultiValue,
                Values = entries.ToList()
            };
            action.Execute(new Library());
            return action;
        }

        /// <summary>
        /// Reads the description and content of every message in the Out queue. A failed read fails
        /// the test rather than yielding an empty entry.
        /// </summary>
        static List<(MessageDescription Description, byte[] Content)> OutMessages(ClientConfiguration client)
        {
            var queue = GatewayFixture.QueueName(client, "Out");
            var gateway = new LMGClient();
            return gateway.GetMessages(queue, null, false).Select(m =>
            {
                MessageDescription description = null;
                byte[] content = null;
                Assert.True(gateway.ReadMessage(queue, m.MessageId, ref description, ref content));
                return (description, content);
            }).ToList();
        }

        [Fact]
        public void PaymentUploadPutsThePaymentFileIntoTheClientsOutQueue()
        {
            var client = GatewayFixture.Client();
            using (var gateway = new GatewayFixture(client))
            {
                var file = Path.Combine(gateway.DataFolder, "payments.xml");
                File.WriteAllText(file, "<Zahlungen><Zahlung Betrag=\"12.50\" /></Zahlungen>");

                var action = Run(new ZVUploadAction(), "Mandant=1001", "Filename=" + file);

                Assert.Empty(action.Errors);
                var message = Assert.Single(OutMessages(client));
                Assert.Equal("payments", message.Description.MessageType);
                Assert.Equal("Zahlungsbereitstellung", message.Description.Description);
                Assert.Contains("<Receiver MandantNr=\"1001\" IsKanzlei=\"false\" />", message.Description.UserDataXml);
                Assert.Equal(File.ReadAllBytes(file), message.Content);
                // The payment file is uploaded byte for byte and is still there afterwards.
                Assert.True(File.Exists(file));
            }
        }

        [Theory]
        [InlineData("Mandant=1001", "<Receiver MandantNr=\"1001\" IsKanzlei=\"false\" />")]
        [InlineData(null, "<Receiver All=\"true\" />")]
        public void FeatureActivationUploadsTheFeaturesAsProtobufAndDeletesTheFile(string mandant, string receiver)
        {
            var client = GatewayFixture.Client();
            using (var gateway = new GatewayFixture(client))
            {
                var file = Path.Combine(gateway.DataFolder, "features.bin");

                // A null Mandant entry is dropped, so the action targets all receivers. "C" has no
                // "/value" and is expected to be missing from the uploaded features.
                var entries = new[] { mandant, "Filename=" + file, "Features=A/1&B/0&C" }.Where(e => e != null).ToArray();
                var action = Run(new FeatureActivationAction(), entries);

                Assert.Empty(action.Errors);
                // The test never writes this file; it must not exist once the upload is done.
                Assert.False(File.Exists(file));
                var message = Assert.Single(OutMessages(client));
                Assert.Equal("FeatureActivation", message.Description.MessageType);
                Assert.Contains(receiver, message.Description.UserDataXml);
                // The content is protobuf; "A/1" and "B/0" become activated true and false.
                var features = Serializer.Deserialize<FeatureActivation>(new MemoryStream(message.Content)).feature;
                Assert.Equal(new[] { "A:True", "B:False" }, features.Select(f => f.name + ":" + f.activated));
            }
        }

        /// <summary>
        /// Without a Filename entry, client 1001 gets a missing-file error. With a file, the
        /// unknown client 4711 gets a not-found error, worded differently by each action.
        /// </summary>
        [Theory]
        [InlineData("ZVUpload", "Mandant=1001", false, "keine Zahlungsdatei")]
        [InlineData("ZVUpload", "Mandant=4711", true, "Der Mandant mit Nr. 4711 konnte nicht gefunden werden.")]
        [InlineData("FeatureActivation", "Mandant=1001", false, "kein Dateiname")]
        [InlineData("FeatureActivation", "Mandant=4711", true, "Der Mandant mit Mandanten Nr. 4711 konnte nicht gefunden werden.")]
        public void WithoutFileOrForAnUnknownClientTheErrorIsLoggedAndNothingUploaded(string kind, string mandant, bool withFile, string error)
        {
            var client = GatewayFixture.Client();
            using (var gateway = new GatewayFixture(client))
            {
                var file = Path.Combine(gateway.DataFolder, "upload.bin");
                File.WriteAllText(file, "content");
                // The file is written in both cases but is named in the entries only when withFile
                // is true.
                var entries = withFile ? new[] { mandant, "Filename=" + file, "Features=A/1" } : new[] { mandant, "Features=A/1" };

                var action = Run(kind == "ZVUpload" ? (SchedulerAction)new ZVUploadAction() : new FeatureActivationAction(), entries);

                Assert.Contains(action.Errors, e => e.Contains(error));
                Assert.Empty(OutMessages(client));
            }
        }
    }
}
