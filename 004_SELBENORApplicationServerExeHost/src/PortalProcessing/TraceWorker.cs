/*
 * Builds trace records through three front ends, one per TraceSource taken from Traces (Worker,
 * Init and Message), and sends each record both to its source and to the console through
 * QueueDiagnostic. Every entry point looks two frames up the call stack for the type and method
 * name, so the record names the caller of whoever called the trace method. The LMGMessage
 * overloads use the message id as the record text. TraceWorker.TraceException on an LMGMessage
 * also stores the exception on the message and decides its HandlerResult.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using SELBENOR.ServiceContract.Common;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    /// <summary>
    /// Class that encapsulates tracing.
    /// </summary>
    public class TraceWorker
    {
        /// <summary>
        /// Static, so all TraceWorker calls in the process share this one source.
        /// </summary>
        private static TraceSource _traceSource = Traces.Worker;

        /// <summary>
        /// Trace a event with additional parameters.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        /// <param name="message">Message.</param>
        /// <param name="detail">Formatable detail message.</param>
        /// <param name="args">Format parameters for detail message.</param>
        public static void Trace(TraceEventType eventType, string message, string detail = null, params object[] args)
        {
            // Formats detail with args only when both are given. A format error is swallowed and
            // the unformatted detail is traced instead. Example: "{0} items" with args 3 becomes
            // "3 items", while "{1}" with one arg stays "{1}".
            try
            {
                if (detail != null && args != null && args.Length > 0)
                    detail = string.Format(CultureInfo.CurrentCulture, detail, args);
            }
            catch (Exception)
            {
            }

            // Frame 0 is this method and frame 1 is its caller, so frame 2 is the caller's caller.
            // When a proxy method calls a trace method, the record therefore names the code that
            // called the proxy. Passing false skips file and line information.
            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            Trace(new QueueDiagnostic.TraceMessage
            {
                EventType = eventType,
                Message = message,
                Detail = detail,
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name,                
            });
        }

        internal static void Trace(TraceEventType eventType, LMGMessage message, string detail, params object[] args)
        {
            try
            {
                if (detail != null && args != null && args.Length > 0)
                    detail = string.Format(detail, args);
            }
            catch (Exception)
            {
            }

            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            // MessageId is read directly, so message must not be null.
            Trace(new QueueDiagnostic.TraceMessage {
                EventType = eventType,
                Message = message.MessageId,
                Detail = detail,
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name,
            });
        }

        /// <summary>
        /// Records a Warning rather than an Error and does not touch any message state.
        /// </summary>
        public static void Trace(Exception e, string message)
        {
            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            Trace(new QueueDiagnostic.TraceMessage
            {
                EventType = TraceEventType.Warning,
                Message = message,
                Detail = QueueDiagnostic.GetExceptionText(e),
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name
            });
        }

        internal static void Trace(Exception e, LMGMessage message)
        {
            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            Trace(new QueueDiagnostic.TraceMessage
            {
                EventType = TraceEventType.Warning,
                Message = message.MessageId,
                Detail = QueueDiagnostic.GetExceptionText(e),
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name
            });
        }

        public static void TraceException(Exception e, string message)
        {
            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            Trace(new QueueDiagnostic.TraceMessage
            {
                EventType = TraceEventType.Error,
                Message = message,
                Detail = QueueDiagnostic.GetExceptionText(e),
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name
            });
        }

        internal static void TraceException(Exception e, LMGMessage message)
        {
            // Appends to the message's exception history, which
            // LMGClientProxy.SwitchMessageFailedStatus later writes into the failed-status text.
            message.Exceptions.Add(e);

            // Overwrites any earlier result, so the latest exception decides. A repairable
            // exception after a plain one sets Retry again, and a plain one after a repairable one
            // sets Failed.
            message.HandlerResult = e is SELBENORRepairableMessageException 
                ? HandlerResultType.Retry : HandlerResultType.Failed;

            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            Trace(new QueueDiagnostic.TraceMessage
            {
                EventType = TraceEventType.Error,
                Message = message.MessageId,
                Detail = QueueDiagnostic.GetExceptionText(e),
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name
            });
        }

        private static void Trace(QueueDiagnostic.TraceMessage traceMessage)
        {
            // Every record uses event id 1, and the trace source gets the full pipe-separated
            // line. ToString also replaces null fields with empty strings before the console write
            // reads them.
            _traceSource.TraceData(traceMessage.EventType, 1, traceMessage.ToString());
            QueueDiagnostic.WriteToConsole(traceMessage);

            
        }
    }
    /// <summary>
    /// Follows the same tracing pattern as TraceWorker, but on the Init source and with
    /// string-based entry points only, so it never reads or changes an LMGMessage.
    /// </summary>
    internal class TraceInit
    {
        private static TraceSource _traceSource = Traces.Init;

        internal static void Trace(TraceEventType eventType, string message, string detail = null, params object[] args)
        {
            try
            {
                if (detail != null && args != null && args.Length > 0)
                    detail = string.Format(CultureInfo.CurrentCulture, detail, args);
            }
            catch (Exception)
            {
            }

            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            Trace(new QueueDiagnostic.TraceMessage
            {
                EventType = eventType,
                Message = message,
                Detail = detail,
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name
            });
        }

        internal static void TraceException(Exception e, string message)
        {
            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            Trace(new QueueDiagnostic.TraceMessage
            {
                EventType = TraceEventType.Error,
                Message = message,
                Detail = QueueDiagnostic.GetExceptionText(e),
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name
            });
        }

        private static void Trace(QueueDiagnostic.TraceMessage traceMessage)
        {
            _traceSource.TraceData(traceMessage.EventType, 1, traceMessage.ToString());
            QueueDiagnostic.WriteToConsole(traceMessage);
        }
    }

    /// <summary>
    /// A third variant on the Message source. Its exception trace only logs and, unlike
    /// TraceWorker's, leaves the message's exception list and HandlerResult unchanged.
    /// </summary>
    internal class TraceMessages
    {
        private static TraceSource _traceSource = Traces.Message;

        /// <summary>
        /// The args here are strings, so callers must convert values before passing them.
        /// </summary>
        internal static void Trace(TraceEventType eventType, LMGMessage message, string detail, params string[] args)
        {
            try
            {
                if (detail != null && args != null && args.Length > 0)
                    detail = string.Format(detail, args);
            }
            catch (Exception)
            {
            }

            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            Trace(new QueueDiagnostic.TraceMessage
            {
                EventType = eventType,
                Message = message.MessageId,
                Detail = detail,
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name
            });
        }

        internal static void TraceException(Exception e, LMGMessage message)
        {
            var stackFrame = new StackFrame(2, false);
            var method = stackFrame.GetMethod();

            Trace(new QueueDiagnostic.TraceMessage
            {
                EventType = TraceEventType.Error,
                Message = message.MessageId,
                Detail = QueueDiagnostic.GetExceptionText(e),
                TypeName = method.DeclaringType?.FullName,
                MethodName = method.Name
            });
        }

        private static void Trace(QueueDiagnostic.TraceMessage traceMessage)
        {
            // Only the timestamp, message and detail reach the trace source, but the console still
            // shows the event type, type and method.
            _traceSource.TraceData(traceMessage.EventType, 1, traceMessage.ToStringMessageOnly());
            QueueDiagnostic.WriteToConsole(traceMessage);
        }
    }
}
