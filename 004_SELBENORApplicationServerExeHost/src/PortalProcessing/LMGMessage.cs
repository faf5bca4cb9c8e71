using System.Collections.Generic;
using Dorrinex.Service.MessageGateway.Contract;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    /// <summary>
    /// Class that encapsulates a message queue message.
    /// </summary>
    class LMGMessage
    {
        /// <summary>
        /// Gets the message id.
        /// </summary>
        public string MessageId { get; private set; }

        /// <summary>
        /// Gets or sets the message description.
        /// </summary>
        public MessageDescription Description { get; set; }

        /// <summary>
        /// Gets or sets the message content.
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Gets or sets the path to the content file (read message to file).
        /// </summary>
        public string ContentFilePath { get; set; }

        /// <summary>
        /// Gets or sets the message handling state.
        /// </summary>
        public HandlerResultType HandlerResult { get; set; }

        /// <summary>
        /// Gets all the exceptions that occured during this - or previous - attempts to handle this message.
        /// </summary>
        public List<System.Exception> Exceptions { get; private set; }

        /// <summary>
        /// Number of max. allowed repairable retries
        /// </summary>
        public int NumberRetries { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LMGMessage"/> class.
        /// </summary>
        /// <param name="messageId">The message identifier.</param>
        public LMGMessage(string messageId)
        {
            // MessageId cannot be changed after construction. All gateway calls and traces key on
            // it.
            MessageId = messageId;
            // Starts empty and is only appended to, so it collects failures across attempts on
            // this instance.
            Exceptions = new List<System.Exception>();
            // A new message starts in Retry. TraceWorker.TraceException moves it to Failed unless
            // the exception is repairable.
            HandlerResult = HandlerResultType.Retry;
            NumberRetries = 0;
        }
    }
}
