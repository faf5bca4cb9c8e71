/*
 * Accepts five payroll message types and reads the optional organization id and sub-type from the
 * message's XML user data. It forwards both, with the content staged in a temporary file, to the
 * payroll processing call. A user data parse error or a malformed organization GUID is traced and
 * stops the message before any file is written. The temp file is deleted once ProcessMessage
 * returns.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Dorrinex.Service.MessageGateway.LegacyClient;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class DorrinexPayrollHandler : IMessageHandlerInbound
    {
        public bool AreYou(string messageType)
        {
            if (messageType == "PayrollRequestMessage" ||
                messageType == "PayrollData" ||
                messageType == "PayrollEmployeeChanges" ||
                messageType == "PayrollFinishedRecordingCommand" ||
                messageType == "PayrollCreatedInstantMessageCommand")
            {
                return true;
            }
            return false;
        }
            
        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            PayrollMetadaten metadaten;
            try
            {
                metadaten = new PayrollMetadaten();

                string userData = message.Description.UserDataXml;
                XDocument userDataXml;
                // A null or empty UserDataXml makes the StringReader or the load throw, and the
                // catch below traces it.
                using (StringReader stringReader = new StringReader(userData))
                {
                    userDataXml = XDocument.Load(stringReader);
                }

                // Both elements are optional: a missing organizationid gives Guid.Empty and a
                // missing messagesubtype gives an empty string. Present values are trimmed first,
                // so surrounding whitespace or line breaks do not break Guid.Parse.
                metadaten.ClientOrganizationId = userDataXml.Root.Element("organizationid") != null ? Guid.Parse(userDataXml.Root.Element("organizationid").Value.Trim()) : Guid.Empty;
                metadaten.SubMessageType = userDataXml.Root.Element("messagesubtype") != null ? userDataXml.Root.Element("messagesubtype").Value.Trim() : "";
            }
            catch (Exception ex)
            {
                // Any failure is traced against the message and the handler returns, so no temp
                // file is written and nothing is processed.
                TraceWorker.TraceException(ex, message);
                return;
            }

            string filename = "";
            // filename is filled by WriteTempFile, and processing and deletion happen only when
            // that write succeeded.
            if (MessageHandlerTools.WriteTempFile(message, ref filename))
            {
                // Verarbeitung der Dorrinex Payroll Nachricht 
                MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessPayrollMessage(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));
                MessageHandlerTools.DeleteTempFile(filename);
            }
        }
    }
}
