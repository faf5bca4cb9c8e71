// Stand-in for the scheduler's support tool (outside):
//   SchedulerSupportTool.exe /saveto:<zip> [/zipmqfiles] [/ziplogfiles]
// writes a zip with the gateway's files (<data>\LMQ\...) and/or the log files (every file below a
// folder named Logs) under the scheduler data path set in its .config; entries keep their paths
// relative to the data path.
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SchedulerSupportTool
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string saveTo = args.Where(a => a.StartsWith("/saveto:", StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(8)).FirstOrDefault();
            bool mqFiles = args.Any(a => a.Equals("/zipmqfiles", StringComparison.OrdinalIgnoreCase));
            bool logFiles = args.Any(a => a.Equals("/ziplogfiles", StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(saveTo))
            {
                Console.Error.WriteLine("usage: SchedulerSupportTool.exe /saveto:<zip> [/zipmqfiles] [/ziplogfiles]");
                return 2;
            }

            string toolFolder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string dataPath = Path.GetFullPath(Path.Combine(toolFolder, ConfigurationManager.AppSettings["SchedulerDataPath"] ?? ""));
            var files = Directory.Exists(dataPath) ? Directory.GetFiles(dataPath, "*", SearchOption.AllDirectories) : new string[0];

            using (var zip = ZipFile.Open(saveTo, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    string relative = file.Substring(dataPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    string[] folders = relative.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    bool isMq = folders[0].Equals("LMQ", StringComparison.OrdinalIgnoreCase);
                    bool isLog = folders.Take(folders.Length - 1).Any(f => f.Equals("Logs", StringComparison.OrdinalIgnoreCase));
                    if ((mqFiles && isMq) || (logFiles && isLog))
                    {
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var entry = zip.CreateEntry(string.Join("/", folders)).Open())
                        {
                            source.CopyTo(entry);
                        }
                    }
                }
            }
            Console.WriteLine($"SchedulerSupportTool: {saveTo} written from {dataPath}");
            return 0;
        }
    }
}
