/*
 * Wraps each call of a message gateway client so that callers get a plain result instead of an
 * exception, unless the proxy was built with throwExceptions set. Every method forwards to the one
 * LMGClient created in the constructor, usually passing the message's MessageId. On failure it
 * either rethrows or traces the exception and returns false or null. The choice of trace call
 * matters: TraceException on an LMGMessage also adds the exception to message.Exceptions and sets
 * its HandlerResult, while Trace only logs a warning. SwitchMessageFailedStatus later turns those
 * gathered exceptions into the text stored with the failed status.
 */
using System;
using System.Collections.Generic;
using Dorrinex.Service.MessageGateway.LegacyClient;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    class LMGClientProxy
    {
        /// <summary>
        /// The single client used by all calls on this proxy; it is created once and never
        /// replaced.
        /// </summary>
        private readonly LMGClient _lmgClient;
        /// <summary>
        /// When true, every catch block rethrows with the original stack. When false (the default),
        /// the failure is traced and the method's default result of false or null is returned.
        /// </summary>
        private bool _throwExceptions;

        public LMGClientProxy(bool throwExceptions = false)
        {
            _throwExceptions = throwExceptions;
            _lmgClient = new LMGClient();
        }

        public IEnumerable<Dorrinex.Service.MessageGateway.Contract.MessageDescription> GetMessages(
            string queueName, string messageType,bool lockMessage)
        {
            IEnumerable<Dorrinex.Service.MessageGateway.Contract.MessageDescription>
                messages = null;

            try
            {
                // Null comes back when the call fails and exceptions are swallowed, so callers
                // must treat null as a failure, not as an empty queue. The error is traced with
                // the queue name as its text, so no LMGMessage state is touched.
                messages = _lmgClient.GetMessages(queueName, messageType, lockMessage);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.TraceException(e, queueName);
            }

            return messages;
        }

        public bool LockMessage(string queueName, LMGMessage message)
        {
            var result = false;
            try
            {
                result = _lmgClient.LockMessage(queueName, message.MessageId);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                // Records the exception on the message and sets HandlerResult to Retry for a
                // repairable exception or Failed otherwise, before false is returned.
                TraceWorker.TraceException(e, message);
            }

            return result;
        }

        public bool ReadMessage(string queueName, LMGMessage message,
            ref Dorrinex.Service.MessageGateway.Contract.MessageDescription messageDescription, ref byte[] content)
        {
            var result = false;

            try
            {
                result = _lmgClient.ReadMessage(queueName, message.MessageId, ref messageDescription, ref content);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.TraceException(e, message);
                // Both ref values are cleared, so after a swallowed failure the caller gets nulls
                // rather than whatever the client may have set before it threw.
                messageDescription = null;
                content = null;
            }

            return result;
        }

        public bool DeleteMessage(string queueName, LMGMessage message)
        {
            var result = false;

            try
            {
                result = _lmgClient.DeleteMessage(queueName, message.MessageId);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.TraceException(e, message);
            }

            return result;
        }

        public bool UnlockMessage(string queueName, LMGMessage message)
        {
            var result = false;

            try
            {
                result = _lmgClient.UnlockMessage(queueName, message.MessageId);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.TraceException(e, message);
            }

            return result;
        }

        public bool SwitchMessageFailedStatus(string queueName, LMGMessage message)
        {
            var result = false;

            try
            {
                // Builds one text block: a line with the message id, then three lines per recorded
                // exception. An LMGException contributes the inner type, message and stack it
                // carries; any other exception contributes its own type name, message and stack.
                // Example: id m1 with one InvalidOperationException whose text is x gives
                // "m1\nException: InvalidOperationException\nx\n", followed by its stack trace and
                // a newline.
                var info = $"{message.MessageId}\n";
                foreach (var me in message.Exceptions)
                {
                    if (me is LMGException)
                    {
                        var le = me as LMGException;
                        info += $"Exception: {le.InnerExceptionType}\n{le.InnerMessage}\n{le.InnerStackTrace}\n";
                    }
                    else
                        info += $"Exception: {me.GetType().Name}\n{me.Message}\n{me.StackTrace}\n";
                }
                // The status is sent as the integer value of MessageStatus.Failed, with the built
                // text attached. An empty Exceptions list still sends the id line alone.
                result = _lmgClient.SetMessageStatus(queueName, message.MessageId, 
                    (int)Dorrinex.Service.MessageGateway.Contract.MessageStatus.Failed, info);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.TraceException(e, message);
            }

            return result;
        }

        public bool WriteMessageLogEntry(string queueName, LMGMessage message,
            Dorrinex.Service.MessageGateway.Contract.LogVerbosity entryType, string text)
        {
            var result = false;

            try
            {
                result = _lmgClient.WriteMessageLogEntry(queueName, message.MessageId, entryType, text);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                // This only logs a warning. Unlike TraceException, it leaves the message's
                // recorded exceptions and HandlerResult as they were.
                TraceWorker.Trace(e, message);
            }

            return result;
        }

        public IEnumerable<Dorrinex.Service.MessageGateway.Contract.MessageLogEntry> GetMessageLogEntries(
            string queueName, LMGMessage message, Dorrinex.Service.MessageGateway.Contract.LogVerbosity entryType)
        {
            IEnumerable<Dorrinex.Service.MessageGateway.Contract.MessageLogEntry>
                result = null;

            try
            {
                result = _lmgClient.GetMessageLogEntries(queueName, message.MessageId, entryType);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.Trace(e, message);
            }

            return result;
        }

        public bool IsAlive()
        {
            var result = false;

            try
            {
                result = _lmgClient.IsAlive();
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                // No queue or message exists here, so a literal text names the check in the trace.
                TraceWorker.Trace(e, "IsAlive");
            }

            return result;
        }

        public bool CreateLogEntry(string queueName, LMGMessage message,
            Dorrinex.Service.MessageGateway.Contract.LogVerbosity verbosity,
            Dorrinex.Service.MessageGateway.Contract.MessageStatus status, string handlerName, string info)
        {
            var result = false;

            try
            {
                result = _lmgClient.CreateLogEntry(queueName, message.MessageId, verbosity, status, handlerName, info);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.Trace(e, message);
            }

            return result;
        }

        public bool CreateLocalErrorMessage(string faultedQueueName,
            LMGMessage message, string userErrorText, string technicalErrorText)
        {
            var result = false;

            try
            {
                // Sends the whole Description, not just the id, to the queue given as
                // faultedQueueName.
                result = _lmgClient.CreateLocalErrorMessage(faultedQueueName, message.Description, userErrorText,
                    technicalErrorText);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.Trace(e, message);
            }

            return result;
        }

        public bool HasLargeMessageContent(Dorrinex.Service.MessageGateway.Contract.MessageDescription description)
        {
            var result = false;

            try
            {
                result = _lmgClient.HasLargeMessageContent(description);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                // The trace uses the description's MessageId string because no LMGMessage is
                // available here.
                TraceWorker.Trace(e, description.MessageId);
            }

            return result;
        }

        public bool CreateMessageFromFile(string queueName,
            LMGMessage message, string contentFilePath)
        {
            var result = false;

            try
            {
                // Like CreateLocalErrorMessage, this passes the message's Description; the content
                // is taken from the file at contentFilePath.
                result = _lmgClient.CreateMessageFromFile(queueName, message.Description, contentFilePath);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.Trace(e, message);
            }

            return result;
        }

        public bool ReadMessageToFile(string queueName, LMGMessage message,
            ref Dorrinex.Service.MessageGateway.Contract.MessageDescription messageDescription, string contentFilePath)
        {
            var result = false;

            try
            {
                result = _lmgClient.ReadMessageToFile(queueName, message.MessageId, ref messageDescription, contentFilePath);
            }
            catch (Exception e)
            {
                if (_throwExceptions)
                    throw;

                TraceWorker.TraceException(e, message);
                // Only the description is cleared; the content goes to contentFilePath, which this
                // method does not touch on failure.
                messageDescription = null;
            }

            return result;
        }
    }
}
