/*
 * Reads an XML Calendar message and turns each appointment into a portal appointment operation.
 * Each appointment whose operation is create, update or delete is written alone to a temp file. It
 * is then passed, with metadata taken from its fields, to ProcessPortalTermin. The loop stops at
 * the first appointment whose processing sets HandlerResult to Failed. Any exception is traced and
 * ends the whole message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals;
using SELBENOR.Foundation.Tools;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal class CalendarMessageHandler : IMessageHandlerInbound
    {
        #region Constructors


        #endregion

        #region IMessageHandlerInbound Members

        public bool AreYou(string messageType)
        {
            // The type must be exactly "Calendar", including case.
            if (messageType == "Calendar")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void HandleMessage(LMGMessage message, string queueName, Dorrinex.Service.MessageGateway.LegacyClient.LMGClientConfiguration clientConfiguration)
        {
            try
            {
                var calendarMessage = DeserializeMessageObject(message.Content);
                // Content with no appointments ends the message without processing anything and
                // without an error.
                if (calendarMessage == null || calendarMessage.appointment == null)
                    return;

                foreach (var messageAppointment in calendarMessage.appointment)
                {
                    Traces.Default.Trace( TraceEventType.Information, TraceMessage.Build("CalendarMessageHandler", $"{messageAppointment.operation} Appointment={messageAppointment.id}"));
                    // Operation names are compared in lowercase, so "Create" and "CREATE" both map
                    // to Insert. Any other name leaves this null, and the appointment is skipped.
                    PortalTerminOperation? cop = null;
                    if (messageAppointment.operation.ToLower() == "create")
                    {
                        cop = PortalTerminOperation.Insert;
                    }
                    else if (messageAppointment.operation.ToLower() == "update")
                    {
                        cop = PortalTerminOperation.Update;
                    }
                    else if (messageAppointment.operation.ToLower() == "delete")
                    {
                        cop = PortalTerminOperation.Delete;
                    }
                    if (cop.HasValue)
                    {
                        var filename = Path.GetTempFileName();
                        try
                        {
                            // The temp file holds a Calendar that wraps only this one appointment.
                            SerializeAppointment(filename, messageAppointment);

                            // This URI is built only for the trace line below.
                            string dorrinexPortalUrl = $"dorrinex-portal://Appointment?operation={messageAppointment.operation}?nid={messageAppointment.id}";
                            Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build("CalendarMessageHandler", $"CreateAppointment: Uri={dorrinexPortalUrl}\n"));

                            var metadaten = new PortalTerminMetadaten
                            {
                                Operation = cop.Value,
                                BeginntAm = messageAppointment.beginOn,
                                Beschreibung = messageAppointment.description,
                                Betreff = messageAppointment.subject,
                                Id = messageAppointment.id,
                                NetworkMemberId = string.IsNullOrEmpty(messageAppointment.memberId) ? Guid.Empty : Guid.Parse(messageAppointment.memberId),
                                Ort = messageAppointment.location
                            };

                            MessageHandlerTools.ProcessMessage(message, queueName,
                                h => h.ProcessPortalTermin(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));

                            // Stops at the first failure so that later appointments are not
                            // applied after an earlier one failed. The finally block still deletes
                            // this file.
                            if (message.HandlerResult == HandlerResultType.Failed)
                                break;
                        }
                        finally
                        {
                            MessageHandlerTools.DeleteTempFile(filename);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceWorker.TraceException(e, message);
            }
        }

        #endregion

        /// <summary>
        /// Uses XmlSerializer for the Calendar type on the raw bytes. If the result is not a
        /// Calendar, the "as" cast gives null, which the caller treats as empty.
        /// </summary>
        private static Calendar DeserializeMessageObject(byte[] content)
        {
            Calendar calendarMessage = null;

            using (var ms = new MemoryStream(content))
            {
                var calSerializer = new XmlSerializer(typeof(Calendar));
                var reader = XmlReader.Create(ms);
                calendarMessage = calSerializer.Deserialize(reader) as Calendar;
                reader.Close();
            }
            return calendarMessage;
        }

        private void SerializeAppointment(string filename, CalendarAppointment messageAppointment)
        {
            var calendarTemp = new Calendar {appointment = new[] {messageAppointment}};
            using (var streamOut = new FileStream(filename, FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(Calendar));
                // Leaving out the XML declaration, together with the empty namespace mapping
                // below, stops the serializer from writing the declaration and the default xsi/xsd
                // namespace attributes.
                var settings = new XmlWriterSettings {OmitXmlDeclaration = true};
                var ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                using (var writer = XmlWriter.Create(streamOut, settings))
                {
                    serializer.Serialize(writer, calendarTemp, ns);
                    // Flushes before the writer is disposed, so all XML reaches the file.
                    writer.Flush();
                }
            }
        }
    }
}
