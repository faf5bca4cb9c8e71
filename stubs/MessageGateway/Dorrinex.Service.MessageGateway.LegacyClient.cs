// Stand-in for the Local Message Gateway's client library (an outside assembly): thin WCF clients
// over the endpoints "LocalWin" (IMessageGateway) and "SelfClientConfig" (IClientConfiguration)
// of the calling program's .config, written from 004's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Dorrinex.Service.MessageGateway.Contract;

namespace Dorrinex.Service.MessageGateway.LegacyClient
{
    /// <summary>A fault from the gateway: the server-side exception's type, message and stack.</summary>
    [Serializable]
    public class LMGException : Exception
    {
        public string InnerExceptionType { get; private set; }
        public string InnerMessage { get; private set; }
        public string InnerStackTrace { get; private set; }

        public LMGException(FaultException fault)
            : base(fault.Message, fault)
        {
            var detail = (fault as FaultException<ExceptionDetail>)?.Detail;
            InnerExceptionType = detail?.Type ?? fault.GetType().Name;
            InnerMessage = detail?.Message ?? fault.Message;
            InnerStackTrace = detail?.StackTrace ?? "";
        }
    }

    /// <summary>One client configuration as the legacy callers see it.</summary>
    public class LMGClientConfiguration
    {
        public Guid _OrganizationId;
        public Guid _KanzleiId;
        public Guid _QueueId;
        public string _ApplicationData;
        public string _ClientType;
    }

    /// <summary>Opens a channel per call; faults become <see cref="LMGException"/>.</summary>
    public abstract class LMGChannelClient<TChannel>
    {
        private readonly string _endpointName;
        private ChannelFactory<TChannel> _factory;

        protected LMGChannelClient(string endpointName)
        {
            _endpointName = endpointName;
        }

        protected T Call<T>(Func<TChannel, T> call)
        {
            if (_factory == null)
                _factory = new ChannelFactory<TChannel>(_endpointName);

            var channel = _factory.CreateChannel();
            var success = false;
            try
            {
                var result = call(channel);
                ((IClientChannel)channel).Close();
                success = true;
                return result;
            }
            catch (FaultException fault)
            {
                throw new LMGException(fault);
            }
            finally
            {
                if (!success)
                    ((IClientChannel)channel).Abort();
            }
        }
    }

    /// <summary>The message queues, over the endpoint "LocalWin".</summary>
    public class LMGClient : LMGChannelClient<IMessageGateway>
    {
        public LMGClient() : base("LocalWin") { }

        public bool IsAlive() => Call(c => c.IsAlive());

        /// <summary>
        /// The queue's messages, only those of <paramref name="messageType"/> unless it is null; with
        /// <paramref name="lockMessage"/> only those this call could lock.
        /// </summary>
        public IEnumerable<MessageDescription> GetMessages(string queueName, string messageType, bool lockMessage)
        {
            var messages = Call(c => c.GetMessages(queueName))
                .Where(m => messageType == null || m.MessageType == messageType).ToList();
            if (lockMessage)
                messages = messages.Where(m => LockMessage(queueName, m.MessageId)).ToList();
            return messages;
        }

        public bool LockMessage(string queueName, string messageId) => Call(c => c.LockMessage(queueName, messageId));

        public bool UnlockMessage(string queueName, string messageId) => Call(c => c.UnlockMessage(queueName, messageId));

        public bool ReadMessage(string queueName, string messageId, ref MessageDescription messageDescription, ref byte[] content)
        {
            var description = Call(c => c.GetMessageDescription(queueName, messageId));
            var bytes = description == null ? null : Call(c => c.GetMessageContent(queueName, messageId));
            if (description == null || bytes == null)
                return false;
            messageDescription = description;
            content = bytes;
            return true;
        }

        public bool ReadMessageToFile(string queueName, string messageId, ref MessageDescription messageDescription, string contentFilePath)
        {
            byte[] content = null;
            if (!ReadMessage(queueName, messageId, ref messageDescription, ref content))
                return false;
            File.WriteAllBytes(contentFilePath, content);
            return true;
        }

        public bool HasLargeMessageContent(MessageDescription description) => Call(c => c.HasLargeMessageContent(description));

        public bool DeleteMessage(string queueName, string messageId) => Call(c => c.DeleteMessage(queueName, messageId));

        public bool SetMessageStatus(string queueName, string messageId, int status, string info) =>
            Call(c => c.SetMessageStatus(queueName, messageId, status, info));

        public bool WriteMessageLogEntry(string queueName, string messageId, LogVerbosity verbosity, string text) =>
            Call(c => c.WriteMessageLogEntry(queueName, messageId, verbosity, text));

        public bool CreateLogEntry(string queueName, string messageId, LogVerbosity verbosity, MessageStatus status,
            string handlerName, string info) =>
            Call(c => c.CreateLogEntry(queueName, messageId, verbosity, status, handlerName, info));

        public IEnumerable<MessageLogEntry> GetMessageLogEntries(string queueName, string messageId, LogVerbosity verbosity) =>
            Call(c => c.GetMessageLogEntries(queueName, messageId, verbosity));

        public bool CreateLocalErrorMessage(string faultedQueueName, MessageDescription description, string userErrorText,
            string technicalErrorText) =>
            Call(c => c.CreateLocalErrorMessage(faultedQueueName, description, userErrorText, technicalErrorText));

        public bool CreateMessageFromFile(string queueName, MessageDescription description, string contentFilePath)
        {
            var content = File.ReadAllBytes(contentFilePath);
            return Call(c => c.CreateMessage(queueName, description, content));
        }
    }

    /// <summary>The client configurations, over the endpoint "SelfClientConfig".</summary>
    public class LMGConfig : LMGChannelClient<IClientConfiguration>
    {
        public LMGConfig() : base("SelfClientConfig") { }

        /// <summary>All configurations (Guid.Empty) or those of one organization.</summary>
        public bool GetClientConfigurations(Guid organizationId, ref List<LMGClientConfiguration> clientConfigurations)
        {
            clientConfigurations = Call(c => c.GetConfigurations())
                .Where(c => organizationId == Guid.Empty || c.Id1 == organizationId)
                .Select(c => new LMGClientConfiguration
                {
                    _OrganizationId = c.Id1,
                    _KanzleiId = c.Id2,
                    _QueueId = c.QueueId,
                    _ApplicationData = c.ApplicationData,
                    _ClientType = c.ClientType
                }).ToList();
            return true;
        }

        public bool GetQueueName(Guid organizationId, Guid kanzleiId, string baseQueue, ref string queueName)
        {
            queueName = Call(c => c.GetQueueName(organizationId, kanzleiId, baseQueue));
            return !string.IsNullOrEmpty(queueName);
        }
    }
}
