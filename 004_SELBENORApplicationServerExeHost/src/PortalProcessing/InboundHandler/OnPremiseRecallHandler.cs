using Dorrinex.Service.MessageGateway.LegacyClient;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    /// <summary>
    /// Handler class for messages to recall OnPremise ADS contents between ADA8
    /// </summary>
    class OnPremiseRecallHandler : IMessageHandlerInbound
    {
        /// <summary>
        /// Determines whether this instance handles the message.
        /// </summary>
        /// <param name="messageType">Request type</param>
        public bool AreYou(string messageType)
        {
            // Only this exact type string is claimed; matching is case-sensitive.
            if (messageType == "rueck_OnPremiseRecall")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Routes the message to the appropriate processor and conducts post-processing
        /// </summary>
        /// <param name="message">LMG message</param>
        /// <param name="queueName">Message queue name</param>
        /// <param name="clientConfiguration">Connected LMG client</param>
        public void HandleMessage(LMGMessage message, string queueName, LMGClientConfiguration clientConfiguration)
        {
            // An empty name lets WriteTempFile choose the path and return it through ref.
            string tempFileName = "";
            if (MessageHandlerTools.WriteTempFile(message, ref tempFileName) == false)
            {
                return;
            }

            // Zero doubles as "not yet captured", so the finally block only restores a value it
            // actually read.
            int normalMaxWorkerFails = 0;
            try
            {
                normalMaxWorkerFails = Program.MaxWorkerFails;

                // This handler allows a much longer processing time (1440) than the invoice
                // handler (60).
                Program.SetMaxProcessingTime(1440);

                MessageHandlerTools.ProcessMessage(message, queueName, h => h.ProcessOnPremiseRecall(clientConfiguration._ApplicationData, clientConfiguration._ClientType,
                   message.MessageId, tempFileName));
                // The temp file is deleted only after successful processing; when ProcessMessage
                // throws it stays on disk.
                MessageHandlerTools.DeleteTempFile(tempFileName);
            }
            finally
            {
                if (normalMaxWorkerFails != 0)
                {
                    Program.MaxWorkerFails = normalMaxWorkerFails;
                }
            }
        }
    }
}
