// Stand-in for the maker's common service-contract assembly (namespace SELBENOR.ServiceContract.Common):
// the fault detail that WCF services hand back and the exception for a message that is to be retried.
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.Common
{
    /// <summary>
    /// Fault detail of a failed service operation: the service-side message and stack trace.
    /// </summary>
    [DataContract]
    public class SELBENORServiceFault
    {
        public SELBENORServiceFault()
        {
        }

        public SELBENORServiceFault(Exception e)
        {
            Message = e.Message;
            StackTrace = e.StackTrace;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string StackTrace { get; set; }
    }

    /// <summary>
    /// A failure that a later try may repair: the message is kept and tried again.
    /// </summary>
    [Serializable]
    public class SELBENORRepairableMessageException : Exception
    {
        public SELBENORRepairableMessageException(string message, int duration = -1)
            : base(message)
        {
            Duration = duration;
        }

        public SELBENORRepairableMessageException(string message, Exception innerException, int duration = -1)
            : base(message, innerException)
        {
            Duration = duration;
        }

        /// <summary>
        /// Minutes until the next try; a negative value keeps the caller's default.
        /// </summary>
        public int Duration { get; }
    }
}
