/*
 * Carries out monitoring commands that arrive as Command objects. Execute matches the name against
 * the six command constants, ignoring case, and hands the command to one private handler. Restart,
 * Disable and Enable each open a new WCF channel from the client endpoint named
 * SelfMessageGatewayManagement and call one management operation on it. ChangeInterval passes its
 * first parameter to Settings. GetLogfile and GetFile turn a first parameter into a file path,
 * read the whole file into a TransferServiceConfiguration, stamp it with the instance id given at
 * construction and upload it through the shared FileTransfer. The channel and file handlers trace
 * their errors instead of passing them to the caller.
 */
using Dorrinex.Service.MessageGateway.Contract;
using Dorrinex.ServiceFoundation.IO;
using Dorrinex.ServiceFoundation.LegacyApplicationHelper;
using Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Files = System.IO.File;


namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    class CommandExecutor
    {
        /// <summary>
        /// Command names that Execute matches without regard to case, so "lmgrestart" selects
        /// Restart as well.
        /// </summary>
        public static readonly string Command_Restart = "LMGRestart";
        public static readonly string Command_Disable = "LMGDisable";
        public static readonly string Command_Enable = "LMGEnable";
        public static readonly string Command_ChangeInterval = "LMGChangeMonitoringInterval";
        public static readonly string Command_GetLogfile = "LMGGetLogfile";
        public static readonly string Command_GetFile = "LMGGetFile";

        /// <summary>
        /// Copied into InstanceId of every payload that GetLogfile and GetFile upload.
        /// </summary>
        private Guid _instanceId;

        /// <summary>
        /// Upload target for both file handlers; each upload task is waited on synchronously.
        /// </summary>
        private FileTransfer _fileTransfer;

        public CommandExecutor(FileTransfer fileTransfer, Guid instanceId)
        {
            _fileTransfer = fileTransfer;
            _instanceId = instanceId;
        }

        public void Execute(Command command)
        {
            // A null command is ignored without any trace entry.
            if (command != null)
            {
                // Parameters are joined with commas only for the trace line; the handlers read the
                // original list.
                var parameters = command.Parameters != null ? string.Join(",", command.Parameters) : "";
                Console.WriteLine($"{this.GetType().Namespace} Command \"{command.Name}\"");
                Static.TraceInformation($"{this.GetType().Name}.Execute Command '{command.Name}' with parameters: {parameters}");

                // Name must not be null, since Equals is called on it. The checks run in order and
                // each match returns at once, so a command reaches exactly one handler.
                if (command.Name.Equals(Command_Restart, StringComparison.InvariantCultureIgnoreCase))
                {
                    Restart();
                    return;
                }
                if (command.Name.Equals(Command_Disable, StringComparison.InvariantCultureIgnoreCase))
                {
                    Disable();
                    return;
                }
                if (command.Name.Equals(Command_Enable, StringComparison.InvariantCultureIgnoreCase))
                {
                    Enable();
                    return;
                }
                if (command.Name.Equals(Command_ChangeInterval, StringComparison.InvariantCultureIgnoreCase))
                {
                    ChangeInterval(command);
                    return;
                }
                if (command.Name.Equals(Command_GetLogfile, StringComparison.InvariantCultureIgnoreCase))
                {
                    GetLogfile(command);
                    return;
                }
                if (command.Name.Equals(Command_GetFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    GetFile(command);
                    return;
                }
                // A name that matches none of the constants only leaves a trace entry; nothing is
                // executed.
                Static.TraceInformation($"Unknown Command: '{command.Name}'");
            }
        }

        void Restart()
        {
            // Building the factory sits outside the try, so any exception it throws goes to the
            // caller of Execute.
            var factory = new ChannelFactory<IMessageGatewayManagement>("SelfMessageGatewayManagement");
            // success turns true only after Close completes, and the finally block uses it to
            // decide whether the channel must be aborted.
            bool success = false;
            IMessageGatewayManagement proxy = null;
            try
            {
                // Runs before the channel is opened; if it throws, no channel is created and
                // Restart is never called on the gateway.
                InternalCommands.WriteRestartFile();
                proxy = factory.CreateChannel();
                proxy.Restart();
                ((IClientChannel)proxy).Close();
                success = true;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, $"Error executing command {Command_Restart}: {ex}");
            }
            finally
            {
                // The failure path aborts instead of closing, because Close on a faulted WCF
                // channel throws again.
                if (!success)
                {
                    if (proxy != null)
                    {
                        ((IClientChannel)proxy).Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Same open, call and close pattern as Restart, without the restart file step; it calls
        /// DisableWorkerServices, and failures are traced and the channel aborted.
        /// </summary>
        void Disable()
        {
            var factory = new ChannelFactory<IMessageGatewayManagement>("SelfMessageGatewayManagement");
            bool success = false;
            IMessageGatewayManagement proxy = null;
            try
            {
                proxy = factory.CreateChannel();
                proxy.DisableWorkerServices();
                ((IClientChannel)proxy).Close();
                success = true;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, $"Error executing command {Command_Disable}: {ex}");
            }
            finally
            {
                if (!success)
                {
                    if (proxy != null)
                    {
                        ((IClientChannel)proxy).Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as Disable, calling EnableWorkerServices instead.
        /// </summary>
        void Enable()
        {
            var factory = new ChannelFactory<IMessageGatewayManagement>("SelfMessageGatewayManagement");
            bool success = false;
            IMessageGatewayManagement proxy = null;
            try
            {
                proxy = factory.CreateChannel();
                proxy.EnableWorkerServices();
                ((IClientChannel)proxy).Close();
                success = true;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, $"Error executing command {Command_Enable}: {ex}");
            }
            finally
            {
                if (!success)
                {
                    if (proxy != null)
                    {
                        ((IClientChannel)proxy).Abort();
                    }
                }
            }
        }

        void ChangeInterval(Command command)
        {
            // Only the first parameter is used. A null list, an empty list or a blank value leaves
            // the interval unchanged, and a value such as "60" is passed on as a raw string
            // without parsing here.
            var interval = command.Parameters?.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(interval))
            {
                Settings.SetInterval(interval);
            }
        }

        void GetLogfile(Command command)
        {
            // ToLower uses the current culture and makes the branch checks below case-insensitive;
            // the lowered value is also sent as conf.Type.
            var type = command.Parameters?.FirstOrDefault()?.ToLower();
            if (!string.IsNullOrWhiteSpace(type))
            {
                TransferServiceConfiguration conf = null;

                // Stays empty for an unknown type and becomes null when a searched folder has no
                // match; both cases skip the read below.
                var path = "";
                // Set only in the support tool branch, whose zip is a temporary file that is
                // removed once read.
                var deletePath = false;

                try
                {
                    if (type == "messagegatewaylogentry")
                    {
                        // Only *.xmllog files in this folder count, and the one with the latest
                        // LastWriteTime is sent.
                        var logBasepath = Path.Combine(ConfigValues.SchedulerDataPath, "LMQ\\Log\\MessageGatewayLogEntry");
                        if (Directory.Exists(logBasepath))
                        {
                            path = Directory.EnumerateFiles(logBasepath, "*.xmllog").OrderByDescending(f => new FileInfo(f).LastWriteTime).FirstOrDefault();
                        }
                    }
                    else if (type == "processdategomessage")
                    {
                        // A fixed file path; whether it exists is checked only after the branches.
                        path = Path.Combine(ConfigValues.SchedulerDataPath, "0\\0\\Logs\\ELSTER-Processing\\ProcessDategoMessage.log");
                    }
                    else if (type == "selbenor.applicationserver.exehost_default")
                    {
                        // This branch and the three below search the same folder and differ only
                        // in the file name pattern, each picking the newest match by
                        // LastWriteTime.
                        var logFolder = Path.Combine(ConfigValues.SchedulerDataPath, "0\\0\\Logs\\SELBENOR-Processing");
                        if (Directory.Exists(logFolder))
                        {
                            path = Directory.EnumerateFiles(logFolder, "SELBENOR.ApplicationServer.ExeHost_Default_*.xml").OrderByDescending(f => new FileInfo(f).LastWriteTime).FirstOrDefault();
                        }
                    }
                    else if (type == "selbenor.applicationserver.exehost_initfails")
                    {
                        var logFolder = Path.Combine(ConfigValues.SchedulerDataPath, "0\\0\\Logs\\SELBENOR-Processing");
                        if (Directory.Exists(logFolder))
                        {
                            path = Directory.EnumerateFiles(logFolder, "SELBENOR.ApplicationServer.ExeHost_InitFails_*.xml").OrderByDescending(f => new FileInfo(f).LastWriteTime).FirstOrDefault();
                        }
                    }
                    else if (type == "selbenor.applicationserver.exehost_messagelog")
                    {
                        var logFolder = Path.Combine(ConfigValues.SchedulerDataPath, "0\\0\\Logs\\SELBENOR-Processing");
                        if (Directory.Exists(logFolder))
                        {
                            path = Directory.EnumerateFiles(logFolder, "SELBENOR.ApplicationServer.ExeHost_MessageLog_*.txt").OrderByDescending(f => new FileInfo(f).LastWriteTime).FirstOrDefault();
                        }
                    }
                    else if (type == "selbenor.applicationserver.exehost_workerfails")
                    {
                        var logFolder = Path.Combine(ConfigValues.SchedulerDataPath, "0\\0\\Logs\\SELBENOR-Processing");
                        if (Directory.Exists(logFolder))
                        {
                            path = Directory.EnumerateFiles(logFolder, "SELBENOR.ApplicationServer.ExeHost_WorkerFails_*.xml").OrderByDescending(f => new FileInfo(f).LastWriteTime).FirstOrDefault();
                        }
                    }
                    else if (type.StartsWith("sst_"))
                    {
                        // The suffix chooses the switches: "sst_zipall" gives " /zipmqfiles
                        // /ziplogfiles", "sst_ziplogfiles" gives " /ziplogfiles".
                        var sstArgs = "";
                        if (type.EndsWith("zipmqfiles") || type.EndsWith("zipall"))
                        {
                            sstArgs += " /zipmqfiles";
                        }
                        if (type.EndsWith("ziplogfiles") || type.EndsWith("zipall"))
                        {
                            sstArgs += " /ziplogfiles";
                        }

                        // An sst_ type without a known suffix builds no switches, so the tool is
                        // not run and path stays empty.
                        if (!string.IsNullOrEmpty(sstArgs))
                        {
                            var exePath = Path.Combine(ConfigValues.SchedulerPath, "SchedulerSupportTool.exe");
                            // Zips go into a fixed subfolder under Temp in the roaming application
                            // data folder, which is created on first use.
                            var workdir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Temp", "2971eb62-566d-41b5-9918-d9129e4aa3a7");
                            if (!Directory.Exists(workdir))
                            {
                                Directory.CreateDirectory(workdir);
                            }
                            // A new GUID file name for each request keeps repeated runs from
                            // writing into the same zip.
                            path = $"{Path.Combine(workdir, Guid.NewGuid().ToString())}.zip";
                            deletePath = true;

                            // The output switch comes first, giving for example
                            // "/saveto:<workdir>\<guid>.zip /zipmqfiles /ziplogfiles".
                            sstArgs = $"/saveto:{path}{sstArgs}";

                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            // With shell execute off, exePath is started directly as an
                            // executable.
                            startInfo.UseShellExecute = false;
                            startInfo.FileName = exePath;
                            startInfo.Arguments = sstArgs;

                            var process = new Process() { StartInfo = startInfo };
                            process.Start();
                            // Waits at most 30 seconds, then ends the tool. The file may then be
                            // missing or incomplete when it is checked below.
                            if (!process.WaitForExit(30000))
                            {
                                process.Kill();
                            }
                            process.Dispose();
                        }
                        else
                        {
                            Static.Trace.TraceEvent(TraceEventType.Error, 0, $"CommandExecutor: Unknown sst-logfile param \"{type}\" in command \"{Command_GetLogfile}\"");
                        }
                    }
                    else
                    {
                        Static.Trace.TraceEvent(TraceEventType.Error, 0, $"CommandExecutor: Unknown logfile param \"{type}\" in command \"{Command_GetLogfile}\"");
                    }

                    // Every branch ends here. A null or empty path means nothing is sent, and no
                    // further trace entry is written.
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        if (Files.Exists(path))
                        {
                            try
                            {
                                conf = new TransferServiceConfiguration();

                                // FileShare.ReadWrite lets the read succeed while another process
                                // still has the log open for writing. The whole file is copied
                                // into memory and becomes conf.Content.
                                using (var fileStreamReader = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    var mStream = new MemoryStream();
                                    fileStreamReader.CopyTo(mStream);
                                    conf.Content = mStream.ToArray();
                                }
                            }
                            finally
                            {
                                // Runs even when reading fails, so the temporary zip is removed
                                // either way. Files found in the log folders are never deleted,
                                // because deletePath stays false for them.
                                if (deletePath)
                                {
                                    Files.Delete(path);
                                }
                            }
                        }
                        else
                        {
                            // Only a warning; conf stays null, so nothing is uploaded.
                            Static.Trace.TraceEvent(TraceEventType.Warning, 0, $"CommandExecutor: Logfile \"{path}\"not found");
                        }
                    }

                }
                catch (Exception e)
                {
                    // A failure while resolving the path, running the tool or reading drops the
                    // payload, so a partly filled conf is never uploaded.
                    conf = null;
                    Static.Trace.TraceEvent(TraceEventType.Error, 0, e.ToString());
                    Console.WriteLine(e.ToString());
                }

                if (conf != null)
                {
                    conf.InstanceId = _instanceId;
                    conf.Type = type;
                    try
                    {
                        // .Result blocks until the upload finishes; a failed task surfaces as an
                        // AggregateException and is caught below.
                        var statusCode = _fileTransfer.Upload(conf).Result;
                        // The status is traced and printed only when the upload returned one.
                        if (statusCode != null)
                        {
                            Static.TraceInformation($"{this.GetType().Namespace} \"{command.Name}\" result: {statusCode}");

                            Console.WriteLine($"{this.GetType().Namespace} \"{command.Name}\" result: {statusCode}");
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        Static.Trace.TraceEvent(TraceEventType.Error, 0, e.ToString());
                    }
                }
            }
            else
            {
                // A missing, null or blank first parameter only produces this trace entry.
                Static.Trace.TraceEvent(TraceEventType.Error, 0, $"CommandExecutor: Empty logfile param in command \"{Command_GetLogfile}\"");

            }
        }

        /// <summary>
        /// Same read and upload flow as GetLogfile, but the only name it accepts is the local
        /// gateway dataset, with or without the .xml extension.
        /// </summary>
        void GetFile(Command command)
        {
            // Lowered first, so "LocalGatewayDataset.XML" also matches.
            var file = command.Parameters?.FirstOrDefault()?.ToLower();
            if (!string.IsNullOrWhiteSpace(file))
            {
                TransferServiceConfiguration conf = null;

                var path = "";
                // Never set to true in this method, so the dataset file stays in place after it is
                // read.
                var deletePath = false;

                try
                {
                    if (file == "localgatewaydataset.xml" || file == "localgatewaydataset")
                    {
                        path = Path.Combine(ConfigValues.SchedulerDataPath, "LMQ\\LocalData\\LocalGatewayDataset.xml");
                    }
                    else
                    {
                        // An unknown name leaves path empty, so the steps below skip the read and
                        // nothing is uploaded.
                        Static.Trace.TraceEvent(TraceEventType.Error, 0, $"CommandExecutor: Unknown file param \"{file}\" in command \"{Command_GetFile}\"");
                    }

                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        if (Files.Exists(path))
                        {
                            try
                            {
                                conf = new TransferServiceConfiguration();

                                using (var fileStreamReader = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    var mStream = new MemoryStream();
                                    fileStreamReader.CopyTo(mStream);
                                    conf.Content = mStream.ToArray();
                                }
                            }
                            finally
                            {
                                if (deletePath)
                                {
                                    Files.Delete(path);
                                }
                            }
                        }
                        else
                        {
                            Static.Trace.TraceEvent(TraceEventType.Warning, 0, $"CommandExecutor: File \"{path}\"not found");
                        }
                    }

                }
                catch (Exception e)
                {
                    conf = null;
                    Static.Trace.TraceEvent(TraceEventType.Error, 0, e.ToString());
                    Console.WriteLine(e.ToString());
                }

                if (conf != null)
                {
                    conf.InstanceId = _instanceId;
                    // Type carries the lowered parameter as given, either
                    // "localgatewaydataset.xml" or "localgatewaydataset".
                    conf.Type = file;
                    try
                    {
                        // Blocking wait as in GetLogfile; failures are traced and not reported to
                        // the caller.
                        var statusCode = _fileTransfer.Upload(conf).Result;
                        if (statusCode != null)
                        {
                            Static.TraceInformation($"{this.GetType().Namespace} \"{command.Name}\" result: {statusCode}");

                            Console.WriteLine($"{this.GetType().Namespace} \"{command.Name}\" result: {statusCode}");
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        Static.Trace.TraceEvent(TraceEventType.Error, 0, e.ToString());
                    }
                }
            }
            else
            {
                // A missing, null or blank first parameter only produces this trace entry.
                Static.Trace.TraceEvent(TraceEventType.Error, 0, $"CommandExecutor: Empty file param in command \"{Command_GetFile}\"");

            }
        }
    }
}
