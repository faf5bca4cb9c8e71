// Stand-in for the Local Message Gateway (an outside Windows service): its WCF contracts and data
// contracts, written from the calls that 002 and 004 make.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Dorrinex.Service.MessageGateway.Contract
{
    [DataContract]
    public class MessageDescription
    {
        [DataMember] public string MessageId { get; set; }
        [DataMember] public string MessageType { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string MIMEType { get; set; }
        [DataMember] public string NetworkMemberId { get; set; }
        [DataMember] public string OrganizationId { get; set; }
        [DataMember] public string OriginalMessageId { get; set; }
        [DataMember] public string ReceiverNetworkMemberId { get; set; }
        [DataMember] public string UserDataXml { get; set; }
        [DataMember] public DateTime CreationDate { get; set; }
    }

    [DataContract]
    public enum LogVerbosity
    {
        [EnumMember] Debug,
        [EnumMember] Status,
        [EnumMember] Diagnostic
    }

    /// <summary>The numbers are those of SetMessageStatus (2 = failed).</summary>
    [DataContract]
    public enum MessageStatus
    {
        [EnumMember] Successfull = 0,
        [EnumMember] Pending = 1,
        [EnumMember] Failed = 2,
        [EnumMember] Deleted = 3
    }

    [DataContract]
    public class MessageLogEntry
    {
        [DataMember] public DateTime Timestamp { get; set; }
        [DataMember] public string QueueName { get; set; }
        [DataMember] public string MessageId { get; set; }
        [DataMember] public LogVerbosity Verbosity { get; set; }
        [DataMember] public MessageStatus? Status { get; set; }
        [DataMember] public string HandlerName { get; set; }
        [DataMember] public string Text { get; set; }
    }

    [DataContract]
    public class MessageQueueStatistics
    {
        [DataMember] public string QueueName { get; set; }
        [DataMember] public int MessageCount { get; set; }
        [DataMember] public DateTime? OldestMessage { get; set; }
        [DataMember] public DateTime? NewestMessage { get; set; }
        [DataMember] public DateTime QueueCreation { get; set; }
    }

    /// <summary>One client of the gateway: Id1 is the organization, Id2 the Kanzlei.</summary>
    [DataContract]
    public class ClientConfiguration
    {
        [DataMember] public Guid Id1 { get; set; }
        [DataMember] public Guid Id2 { get; set; }
        [DataMember] public Guid QueueId { get; set; }
        [DataMember] public string Url { get; set; }
        [DataMember] public string ClientType { get; set; }
        [DataMember] public string ApplicationData { get; set; }
    }

    /// <summary>The message queues: endpoint "LocalWin".</summary>
    [ServiceContract]
    public interface IMessageGateway
    {
        [OperationContract] bool IsAlive();
        [OperationContract] MessageDescription[] GetMessages(string queueName);
        [OperationContract] MessageQueueStatistics[] GetQueueStatistics(string queueName);
        [OperationContract] bool LockMessage(string queueName, string messageId);
        [OperationContract] bool UnlockMessage(string queueName, string messageId);
        /// <summary>The description, or null when the message is not in the queue.</summary>
        [OperationContract] MessageDescription GetMessageDescription(string queueName, string messageId);
        /// <summary>The content, or null when the message is not in the queue.</summary>
        [OperationContract] byte[] GetMessageContent(string queueName, string messageId);
        /// <summary>Whether the content of the message with this id (in any queue) is above the configured size.</summary>
        [OperationContract] bool HasLargeMessageContent(MessageDescription description);
        [OperationContract] bool DeleteMessage(string queueName, string messageId);
        [OperationContract] bool SetMessageStatus(string queueName, string messageId, int status, string info);
        [OperationContract] bool WriteMessageLogEntry(string queueName, string messageId, LogVerbosity verbosity, string text);
        [OperationContract] bool CreateLogEntry(string queueName, string messageId, LogVerbosity verbosity, MessageStatus status, string handlerName, string info);
        [OperationContract] MessageLogEntry[] GetMessageLogEntries(string queueName, string messageId, LogVerbosity verbosity);
        [OperationContract] bool CreateMessage(string queueName, MessageDescription description, byte[] content);
        [OperationContract] bool CreateLocalErrorMessage(string faultedQueueName, MessageDescription description, string userErrorText, string technicalErrorText);
    }

    /// <summary>The client configurations: endpoint "SelfClientConfig".</summary>
    [ServiceContract]
    public interface IClientConfiguration
    {
        [OperationContract] ClientConfiguration[] GetConfigurations();
        /// <summary>"&lt;QueueId&gt;_&lt;queueBase&gt;" of the client with these ids.</summary>
        [OperationContract] string GetQueueName(Guid id1, Guid id2, string queueBase);
    }

    /// <summary>The gateway itself: endpoint "SelfMessageGatewayManagement".</summary>
    [ServiceContract]
    public interface IMessageGatewayManagement
    {
        [OperationContract] void Restart();
        [OperationContract] void DisableWorkerServices();
        [OperationContract] void EnableWorkerServices();
        [OperationContract] bool AreWorkerServicesEnabled();
    }
}
