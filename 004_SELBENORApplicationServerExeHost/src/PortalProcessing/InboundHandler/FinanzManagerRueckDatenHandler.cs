/*
 * Handles "Finanz_Manager_Rueck" messages. It takes the receiver network member id as the client
 * organization and passes it, with the content written to a temp file, to
 * ProcessFinanzmanagerMessage.
 */
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    class FinanzManagerRueckDatenHandler : IMessageHandlerInbound
    {
        #region Constructors


        #endregion

        #region IMessageHandlerInbound Members

        public bool AreYou(string messageType)
        {
            if (messageType == "Finanz_Manager_Rueck")
            {
                return true;
            }

            return false;
        }

        public void HandleMessage(LMGMessage message, string queueName, Dorrinex.Service.MessageGateway.LegacyClient.LMGClientConfiguration clientConfiguration)
        {
            var metadaten = new FinanzmanagerMetadaten();
            // Not caught here: a missing or malformed receiver id throws to the caller before any
            // temp file is written.
            metadaten.ClientOrganizationId = System.Guid.Parse(message.Description.ReceiverNetworkMemberId);

            var filename = "";
            // If the temp file cannot be written, the message is silently skipped.
            if (MessageHandlerTools.WriteTempFile(message, ref filename))
            {
                MessageHandlerTools.ProcessMessage(message, queueName,
                    h => h.ProcessFinanzmanagerMessage(metadaten, clientConfiguration._ApplicationData, clientConfiguration._ClientType, message.MessageId, filename));

                MessageHandlerTools.DeleteTempFile(filename);
            }
        }

        #endregion
    }
}
