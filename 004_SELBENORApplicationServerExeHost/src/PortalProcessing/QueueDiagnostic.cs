/*
 * Turns exceptions into readable text and writes trace records to the console. GetExceptionText
 * fills the Detail of each TraceMessage that the tracing classes build. TraceMessage renders one
 * record either as a pipe-separated line with type and method or as a shorter message-only line.
 * WriteToConsole prints the same record in colors chosen by event type.
 */
using System;
using Dorrinex.Service.MessageGateway.LegacyClient;
using System.Diagnostics;
using SELBENOR.ServiceContract.Common;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    /// <summary>
    /// Class for tracing framework specific stuff.
    /// </summary>
    internal static class QueueDiagnostic
    {
        /// <summary>
        /// Returns an empty string for null. The exception kinds are checked in order and only one
        /// branch runs. An LMGException uses the inner details it carries; a repairable message
        /// exception prefers its inner exception over itself; a service fault prefers its Detail
        /// payload. Anything else prints its own type, message and stack plus one level of inner
        /// exception, never deeper.
        /// </summary>
        public static string GetExceptionText(Exception e)
        {
            string detail = "";
            if (e != null)
            {
                if (e is LMGException)
                {
                    LMGException lex = (LMGException)e;
                    detail += string.Format("Exception: {0}\n{1}\n{2}\n", lex.InnerException, lex.InnerMessage, lex.InnerStackTrace);
                }
                else if (e is SELBENORRepairableMessageException)
                {
                    SELBENORRepairableMessageException lex = (SELBENORRepairableMessageException)e;

                    // When an inner exception is present, only it is shown, so the wrapper's own
                    // message and stack are left out.
                    if (lex.InnerException != null)
                        detail += string.Format("InnerException: {0}\n{1}\n{2}\n", lex.InnerException.GetType().Name, lex.InnerException.Message, lex.InnerException.StackTrace);
                    else
                        detail += string.Format("SELBENORRepairableMessageException\n{0}\n{1}\n", lex.Message, lex.StackTrace);
                }
                else if (e is System.ServiceModel.FaultException<SELBENORServiceFault>)
                {
                    System.ServiceModel.FaultException<SELBENORServiceFault> fe = (System.ServiceModel.FaultException<SELBENORServiceFault>)e;

                    // With a Detail, the message and stack come from the fault's Detail rather
                    // than from the exception itself. Without one, the output is the same as in
                    // the final branch.
                    if (fe.Detail != null)
                        detail += string.Format("Exception: {0}\n{1}\n{2}\n", fe.GetType().Name, fe.Detail.Message, fe.Detail.StackTrace);
                    else
                    {
                        detail += string.Format("Exception: {0}\n{1}\n{2}\n", e.GetType().Name, e.Message, e.StackTrace);
                        if (e.InnerException != null)
                            detail += string.Format("InnerException: {0}\n{1}\n{2}\n", e.InnerException.GetType().Name, e.InnerException.Message, e.InnerException.StackTrace);
                    }
                }
                else
                {
                    detail += string.Format("Exception: {0}\n{1}\n{2}\n", e.GetType().Name, e.Message, e.StackTrace);
                    if (e.InnerException != null)
                        detail += string.Format("InnerException: {0}\n{1}\n{2}\n", e.InnerException.GetType().Name, e.InnerException.Message, e.InnerException.StackTrace);
                }
            }
            return detail;
        }

        /// <summary>
        /// Class that encapsulates a trace message.
        /// </summary>
        internal class TraceMessage
        {
            /// <summary>
            /// Gets the timestamp of this message.
            /// </summary>
            public DateTime Timestamp { get; private set; }

            /// <summary>
            /// Gets or sets the event type for this message.
            /// </summary>
            public TraceEventType EventType { get; set; }

            /// <summary>
            /// Gets or sets the message text.
            /// </summary>
            public string Message { get; set; }

            /// <summary>
            /// Gets or sets additional details to the message text.
            /// </summary>
            public string Detail { get; set; }

            /// <summary>
            /// Gets or sets the method name (optional)
            /// </summary>
            public string MethodName { get; set; }

            /// <summary>
            /// Gets or sets the type name (optional)
            /// </summary>
            public string TypeName { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="TraceMessage"/> class.
            /// </summary>
            public TraceMessage()
            {
                // Local time, taken once when the record is created rather than when it is
                // written.
                Timestamp = DateTime.Now;
            }

            /// <summary>
            /// Converts this trace message to a string.
            /// </summary>
            /// <returns>A string.</returns>
            public override string ToString()
            {
                // Null properties are replaced with empty strings on the object itself, so
                // ToString changes the record it is called on. Example: a Warning with TypeName
                // null, MethodName Run, Message m1 and Detail d gives the timestamp followed by "
                // | Warning |  | Run | m1 | d".
                Message = Message ?? "";
                Detail = Detail ?? "";
                TypeName = TypeName ?? "";
                MethodName = MethodName ?? "";

                return $"{Timestamp:yyyy-MM-dd HH:mm:ss} | " +
                       $"{EventType} | " +
                       $"{TypeName} | {MethodName} | " +
                       $"{Message} | " +
                       $"{Detail}";
            }

            public string ToStringMessageOnly()
            {
                // Leaves out the event type and the type and method names. Like ToString, it
                // writes empty strings back into a null Message or Detail.
                Message = Message ?? "";
                Detail = Detail ?? "";
                return $"{Timestamp:yyyy-MM-dd HH:mm:ss} | {Message} | {Detail}";
            }
        }

        internal static void WriteToConsole(TraceMessage traceMessage)
        {
            ConsoleColor foregroundColor;

            // Start and Stop print cyan, Warning yellow, and Critical and Error red. Every other
            // event type, such as Information or Verbose, prints white.
            switch (traceMessage.EventType)
            {
                case TraceEventType.Start:
                case TraceEventType.Stop:
                    foregroundColor = ConsoleColor.Cyan;
                    break;
                case TraceEventType.Warning:
                    foregroundColor = ConsoleColor.Yellow;
                    break;
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    foregroundColor = ConsoleColor.Red;
                    break;
                default:
                    foregroundColor = ConsoleColor.White;
                    break;
            }

            Console.ForegroundColor = foregroundColor;
            // The first line holds the time of day only, the event type, and then the type and
            // method joined by two colons in dark green. The message and the detail follow on
            // their own lines in white and dark gray.
            Console.Write("{0:HH:mm:ss} ", traceMessage.Timestamp);
            Console.ForegroundColor = foregroundColor;
            Console.Write("{0}", traceMessage.EventType);

            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine(" {0}::{1}", traceMessage.TypeName, traceMessage.MethodName);

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("{0}", traceMessage.Message);

            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine("{0}", traceMessage.Detail);

            // Restores the console colors so that later writes outside this method are not left in
            // dark gray.
            Console.ResetColor();
        }


    }
}
