/*
 * Shared helpers for the inbound handlers. The portal processor is loaded by reflection, a
 * handler-specific call is run on it, and its integer return value is mapped onto the message's
 * HandlerResult. Temp files are managed under a fixed folder in the user's ApplicationData.
 * Handlers typically call WriteTempFile, then ProcessMessage, then DeleteTempFile, passing the
 * same filename through all three.
 */
using System;
using System.Diagnostics;
using System.IO;

using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal static class MessageHandlerTools
    {
        /// <summary>
        /// A new processor instance is created on every call. With a message, a load error is
        /// traced and null is returned; with a null message, the error is rethrown to the caller.
        /// </summary>
        public static IPortalMessageProcessing LoadPortalProcessingHandler(LMGMessage message)
        {
            IPortalMessageProcessing result = null;
            try
            {
                var assemblyName = "SELBENOR.ApplicationServer.PortalProcessing";
                result = LoadDynamic<IPortalMessageProcessing>($"{assemblyName}.PortalMessageProcessing", assemblyName);
            }
            catch (Exception ex)
            {
                if (message != null)
                {
                    TraceWorker.TraceException(ex, message);
                }
                else
                {
                    throw ex;
                }
            }
            return result;
        }

        /// <summary>
        /// Type.GetType resolves the "Class,Assembly" form and returns null when either cannot be
        /// found. Activator.CreateInstance needs a public parameterless constructor. The as-cast
        /// yields null when the type does not implement T, which is reported as a failed instance
        /// creation.
        /// </summary>
        private static T LoadDynamic<T>(string className, string assemblyName) where T : class
        {
            T obj = null;
            Type t = System.Type.GetType($"{className},{assemblyName}");
            if (t != null)
            {
                obj = System.Activator.CreateInstance(t) as T;
                if (obj == null)
                {
                    throw new Exception($"Beim Laden der Klasse \"{className}\" in der DLL \"{assemblyName}\" ist ein Fehler aufgetreten: Instanz konnte nicht erstellt werden.");
                }
            }
            else
            {
                throw new Exception($"Beim Laden der Klasse \"{className}\" in der DLL \"{assemblyName}\" ist ein Fehler aufgetreten: Klasse oder Assembly konnte nicht geladen werden.");
            }
            return obj;
        }

        /// <summary>
        /// If the processor cannot be loaded, nothing runs and HandlerResult stays as it was. A
        /// return value of 0 means success and any other value means failure. Exceptions from the
        /// call are traced without setting HandlerResult here.
        /// </summary>
        public static void ProcessMessage(LMGMessage message, string queueName, Func<IPortalMessageProcessing, int> func)
        {
            var handlerObject = LoadPortalProcessingHandler(message);
            if (handlerObject != null)
            {
                try
                {
                    // The processor is told the queue, message id and type before the
                    // handler-specific call. A message without a description passes "" as the
                    // type.
                    handlerObject.SetCurrentProcessingInfos(queueName, message.MessageId, message.Description?.MessageType ?? "");
                    var result = func(handlerObject);
                    if (result == 0)
                    {
                        message.HandlerResult = HandlerResultType.Successfull;
                    }
                    else
                    {
                        message.HandlerResult = HandlerResultType.Failed;
                    }
                }
                catch (Exception ex)
                {
                    TraceWorker.TraceException(ex, message);
                }
            }
        }

        public static string GetTempFileName(string extension = "tmp")
        {
            // The target is a fixed subfolder under the roaming ApplicationData folder's Temp
            // directory, created on first use.
            string path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Temp\\2971eb62-566d-41b5-9918-d9129e4aa3a7");
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Each call yields a new GUID-based name with the requested extension, for example
                // "<guid>.tmp"; the file itself is not created here.
                path = Path.Combine(path, $"{Guid.NewGuid()}.{extension}");
            }
            catch (Exception ex)
            {
                TraceWorker.Trace(TraceEventType.Warning, "GetTempFileName", QueueDiagnostic.GetExceptionText(ex));
                // Fallback when the folder cannot be used: Path.GetTempFileName creates an empty
                // .tmp file in the system temp folder and ignores the requested extension.
                path = Path.GetTempFileName();
            }
            return path;
        }

        /// <summary>
        /// A filename passed in non-empty is reused, and FileMode.Create overwrites an existing
        /// file. On any failure, filename is reset to "" so that a later DeleteTempFile call does
        /// nothing, and false is returned.
        /// </summary>
        public static bool WriteTempFile(LMGMessage message, ref string filename)
        {
            bool result = false;
            try
            {
                if (String.IsNullOrEmpty(filename))
                {
                    filename = GetTempFileName("tmp");
                }
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    fs.Write(message.Content, 0, message.Content.Length);
                    fs.Flush();
                }
                result = true;
            }
            catch (Exception ex)
            {
                filename = "";
                TraceWorker.TraceException(ex, message);
            }
            return result;
        }

        /// <summary>
        /// Returns true also when there is nothing to delete, whether the name is empty or the file
        /// is absent. It returns false only when deletion throws, which is logged as a warning
        /// rather than rethrown.
        /// </summary>
        public static bool DeleteTempFile(String filename)
        {
            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    File.Delete(filename);
                }
                result = true;
            }
            catch (Exception ex)
            {
                TraceWorker.Trace(TraceEventType.Warning, "DeleteTempFile", "Temporäre Datei \"{0}\" konnte nicht gelöscht werden: {1} {2}", filename, ex.GetType().Name, ex.Message);
            }
            return result;
        }
    }
}
