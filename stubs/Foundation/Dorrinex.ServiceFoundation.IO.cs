// Stand-in for the maker's IO helper assembly (outside): file hashes, DataContract files, recursive file
// search, file names next to a file, and the file scopes of remote configuration changes.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Dorrinex.ServiceFoundation.IO
{
    public static class FileHelper
    {
        /// <summary>MD5 of the file's bytes as 32 lower-case hex digits (as md5sum prints it).</summary>
        public static string GetMD5Hash(string fileName)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileName))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>Writes the object as DataContract XML to the file (replacing it).</summary>
        public static void SerializeDataContract(string path, object value)
        {
            using (var stream = new FileStream(path, FileMode.Create))
            {
                new DataContractSerializer(value.GetType()).WriteObject(stream, value);
            }
        }
    }

    public static class DirectoryHelper
    {
        /// <summary>Files matching <paramref name="searchPattern"/> in the folder and all its subfolders; none when it does not exist.</summary>
        public static string[] FindFiles(string directory, string searchPattern)
        {
            if (!Directory.Exists(directory))
                return new string[0];
            return Directory.GetFiles(directory, searchPattern, SearchOption.AllDirectories);
        }
    }

    public static class PathHelper
    {
        /// <summary>The path of a file named <paramref name="fileName"/> in the folder of <paramref name="file"/>.</summary>
        public static string MakeFileNameInSameDirectory(string file, string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(file), fileName);
        }
    }

    /// <summary>Which files a configuration change applies to.</summary>
    public enum ConfigFileScope
    {
        /// <summary>The files named after the scope (relative ones in the program's folder).</summary>
        FullNames,
        /// <summary>All *.config files in the program's folder.</summary>
        AllConfigs,
        /// <summary>The program's own .config file.</summary>
        AppConfig,
        /// <summary>The files in the program's folder matching the pattern named after the scope.</summary>
        WildCardFiles,
        /// <summary>The program's .config and the *.config files under the folder named after the scope.</summary>
        AppConfigAndDirectory,
        /// <summary>All *.config files under the program's folder.</summary>
        AllConfigsRecurse,
        /// <summary>The files under the program's folder matching the pattern named after the scope.</summary>
        WildCardFilesRecurse,
        /// <summary>The gateway's LocalGatewayDataset.xml.</summary>
        LocalGatewayDataset,
        /// <summary>The program's user.config.</summary>
        UserConfig,
    }
}
