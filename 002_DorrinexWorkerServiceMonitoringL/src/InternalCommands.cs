/*
 * Writes the current CommandId to restart.txt beside the entry assembly so a later run can read
 * back which command caused the exit. Kill writes that file and then ends the process with exit
 * code 1.
 */
using System;
using System.IO;
using System.Reflection;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    internal class InternalCommands
    {
        public static Guid CommandId { get; set; }


        static string RestartFile => Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "restart.txt");


        public static Guid ReadRestartFile()
        {
            Guid lastExitGuid = Guid.Empty;
            if (File.Exists(RestartFile))
            {
                // A missing file and text that is not a GUID both leave Guid.Empty, so callers
                // cannot tell these two cases apart.
                Guid.TryParse(File.ReadAllText(RestartFile), out lastExitGuid);
            }

            return lastExitGuid;
        }

        public static void DeleteRestartFile()
        {
            if (File.Exists(RestartFile))
            {
                File.Delete(RestartFile);
            }
        }

        public static void WriteRestartFile()
        {
            try
            {
                DeleteRestartFile();
                File.WriteAllText(RestartFile, CommandId.ToString());
            }
            catch
            {
                //Cannot do anything?
            }
        }

        public void Kill()
        {
            WriteRestartFile();
            Environment.Exit(1);
        }
    }
}
