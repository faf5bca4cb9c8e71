/*
 * Downloads plugin files over HTTP into a directory under the entry assembly's folder. Every
 * target path is checked to stay inside its base directory, and when a hash is given the file's
 * MD5 must match. If the target file already exists, the download goes to a sibling directory with
 * the suffix ".update" instead. The public methods block on the async path and unwrap
 * AggregateException so they can trace and rethrow the inner error. GetCommandPlugin then
 * refreshes CommandRegistry.
 */
using Dorrinex.ServiceFoundation.IO;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    internal class PluginDownloader
    {
        /// <summary>
        /// Streams the body straight to disk. ResponseHeadersRead avoids buffering the whole body,
        /// EnsureSuccessStatusCode throws before the file is opened, and FileMode.Create truncates
        /// any existing file.
        /// </summary>
        private static async Task DownloadFile(string destinationFile, string url)
        {
            using (var client = new HttpClient())
            {
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    using (var streamToReadFrom = await response.Content.ReadAsStreamAsync())
                    {
                        using (var streamToWriteTo = File.Open(destinationFile, FileMode.Create))
                        {
                            await streamToReadFrom.CopyToAsync(streamToWriteTo);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Compares full paths case-insensitively, with trailing separators trimmed. The path
        /// passes if it equals the base or starts with the base plus a separator. Example: base
        /// C:\app with path C:\app\..\other resolves to C:\other and fails, and the separator check
        /// also rejects C:\app2. Null or empty inputs resolve to the current directory.
        /// </summary>
        private static void EnsureInsideDirectory(string baseDirectory, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory).TrimEnd(separators);
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(separators);
            if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase)
                && !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApplicationException("Invalid path " + path);
            }
        }


        private async Task<string> GetPluginAsync(string directoryName, string fileName, string md5, string url)
        {

            string destinationFile = Path.Combine(directoryName, fileName);
            EnsureInsideDirectory(directoryName, destinationFile);
            // An existing file is never overwritten here. For example, if plugins\a.dll is already
            // present, the download goes to plugins.update\a.dll.
            if (File.Exists(destinationFile))
            {
                string directoryUpdate = directoryName + ".update";
                destinationFile = Path.Combine(directoryUpdate, fileName);
                EnsureInsideDirectory(directoryUpdate, destinationFile);
                if (!Directory.Exists(directoryUpdate))
                {
                    Directory.CreateDirectory(directoryUpdate);
                }
            }
            else if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            await DownloadFile(destinationFile, url);
            // A null or empty md5 skips the check. A mismatch deletes the downloaded file before
            // throwing.
            if (md5 != null && md5.Length > 0 && FileHelper.GetMD5Hash(destinationFile) != md5)
            {
                File.Delete(destinationFile);
                throw new ApplicationException("Invalid md5 hash for file " + fileName);
            }


            return destinationFile;
        }

        public string GetGeneralPlugin(string pluginDirectory, string fileName, string md5, string url)
        {
            string baseDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string directoryName = Path.Combine(baseDirectory, pluginDirectory);
            string destinationFile = "";

            try
            {
                EnsureInsideDirectory(baseDirectory, directoryName);
                destinationFile = GetPluginAsync(directoryName, fileName, md5, url).Result;
            }
            catch (Exception ex)
            {

                // Result wraps failures in AggregateException, so unwrapping lets the trace and
                // the rethrown exception show the underlying error.
                if (ex is AggregateException && ex.InnerException != null)
                    ex = ex.InnerException;
                Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                throw ex;
            }

            return destinationFile;
        }

        public string GetCommandPlugin(string fileName, string md5, string url)
        {
            string destinationFile = "";


            try
            {
                destinationFile = GetPluginAsync(CommandRegistry.PluginDirectory, fileName, md5, url).Result;

            }
            catch (Exception ex)
            {

                if (ex is AggregateException && ex.InnerException != null)
                    ex = ex.InnerException;
                Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                throw ex;
            }

            // Reached only after a successful download, since every failure is rethrown above.
            CommandRegistry.Refresh();
            return destinationFile;
        }
    }
}
