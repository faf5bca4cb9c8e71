/*
 * Reassembles a message that was sent in numbered parts into one temporary file.
 * IsMultipartMessage checks that a message description has the form of a GUID, a space, then
 * part/total. ProcessPart expects a description that passed that check. It stores each part in a
 * folder per GUID and, once every part from 1 to total is present, concatenates them in order into
 * a new file. The returned instance reports whether that file exists yet, and disposing it deletes
 * the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dorrinex.Service.MessageGateway.Contract;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler
{
    internal class MultipartMessage : IDisposable
    {
        /// <summary>
        /// Picks the shared working folder once. It uses LocalGatewayMultipartData beside the
        /// assembly's parent folder if that exists, and otherwise the one beside the assembly,
        /// creating it when missing.
        /// </summary>
        static MultipartMessage()
        {
            var executingAssemblyDir = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory;
            var tmpBaseFolder = Path.Combine(executingAssemblyDir.Parent.FullName, "LocalGatewayMultipartData");
            if (!Directory.Exists(tmpBaseFolder))
            {
                tmpBaseFolder = Path.Combine(executingAssemblyDir.FullName, "LocalGatewayMultipartData");
                if (!Directory.Exists(tmpBaseFolder))
                {
                    Directory.CreateDirectory(tmpBaseFolder);
                }
            }
            TmpBaseFolder = tmpBaseFolder;
        }
        private static readonly string TmpBaseFolder;

        #region Public API
        public bool ContentCompleted { get; private set; }

        public string ContentFullPath { get; private set; }

        /// <summary>
        /// Used for an incomplete message, leaving ContentCompleted false and ContentFullPath null.
        /// </summary>
        private MultipartMessage() : this(false, null) { }
        private MultipartMessage(bool contentCompleted, string contentFileFullPath)
        {
            ContentCompleted = contentCompleted;
            ContentFullPath = contentFileFullPath;
        }

        public static bool IsMultipartMessage(MessageDescription description)
        {
            if (string.IsNullOrEmpty(description.Description))
            {
                return false;
            }

            // Splits on single spaces, so a description with extra spaces or more words is not
            // treated as multipart.
            string[] split = description.Description.Split(' ');
            if (split.Length != 2)
            {
                return false;
            }

            Guid tmpGuid;
            if (!Guid.TryParse(split[0], out tmpGuid))
            {
                return false;
            }

            // For example, a GUID followed by " 2/3" passes. The numbers are only checked to be
            // integers, not that the part lies between 1 and the total.
            split = split[1].Split('/');
            if (split.Length != 2)
            {
                return false;
            }

            int packageNumber;
            if (!int.TryParse(split[0], out packageNumber))
            {
                return false;
            }
            int packageSize;
            if (!int.TryParse(split[1], out packageSize))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a completed instance only on the call that supplies the last missing part. Parts
        /// may arrive in any order, and a repeated part overwrites its earlier file.
        /// </summary>
        public static MultipartMessage ProcessPart(MessageDescription description, byte[] content)
        {
            string[] split = description.Description.Split(' ');
            Guid bundleGuid = Guid.Parse(split[0]);
            string[] nums = split[1].Split('/');
            int packageNumber = int.Parse(nums[0]);
            int packages = int.Parse(nums[1]);

            var packageDir = GetOrCreatePackageDir(bundleGuid);
            // Part file names include the total, for example GUID-2of3.part, so parts announced
            // with a different total are not counted together.
            File.WriteAllBytes(Path.Combine(packageDir.FullName, BuildPackageFileName(bundleGuid, packageNumber, packages)), content);

            List<string> packageFiles = new List<string>();

            var dirContent = new HashSet<string>(packageDir.EnumerateFiles().Select(x => x.Name));
            // With a total of 3, the files 1of3, 2of3 and 3of3 must all exist, and the first gap
            // ends the call. A total of 0 or less skips the loop and yields an empty file reported
            // as completed.
            for (int i = 1; i <= packages; i++)
            {
                string packageName = BuildPackageFileName(bundleGuid, i, packages);
                if (dirContent.Contains(packageName))
                {
                    packageFiles.Add(packageName);
                }
                else
                {
                    return new MultipartMessage(); // not finally completed, yet
                }
            }

            // The joined content gets a fresh random name in the base folder, outside the part
            // folder that is deleted below.
            string contentFile = Path.Combine(TmpBaseFolder, $"{Guid.NewGuid().ToString()}.tmp");
            using (FileStream contentStream = new FileStream(contentFile, FileMode.Create))
            { 
                // Copies the parts in the order 1 to total collected above, which gives the byte
                // order of the whole message.
                for (int i = 0; i < packageFiles.Count; i++)
                {
                    using (FileStream fileStream = new FileStream(Path.Combine(packageDir.FullName, packageFiles.ElementAt(i)), FileMode.Open))
                    {
                        fileStream.CopyTo(contentStream);
                    }
                }
            }

            // Removes the part folder with all its part files once they have been joined.
            Directory.Delete(packageDir.FullName, true);
            return new MultipartMessage(true, contentFile);
        }

        private static DirectoryInfo GetOrCreatePackageDir(Guid package)
        {
            string dirPath = Path.Combine(TmpBaseFolder, $"MultipartMessage-{package.ToString()}");
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            return new DirectoryInfo(dirPath);
        }

        private static string BuildPackageFileName(Guid bundleGuid, int packageNo, int packages)
        {
            return $"{bundleGuid}-{packageNo}of{packages}.part";
        }

        /// <summary>
        /// Deletes the joined file. For an incomplete instance ContentFullPath is null and
        /// File.Exists returns false, so nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (File.Exists(ContentFullPath))
            {
                File.Delete(ContentFullPath);
            }
        }
        #endregion
    }
}
