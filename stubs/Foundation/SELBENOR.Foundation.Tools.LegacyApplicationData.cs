// Stand-in for the maker's framework assembly (SELBENOR.Foundation.Tools): the process-wide data of the
// legacy application the application server (004) works for. Written from its callers.
using System;

namespace SELBENOR.Foundation.Tools
{
    public enum LegacyApplicationType
    {
        Unknown = 0,
        Dorrinex = 1,
        Tsenit = 2
    }

    public class LegacyApplicationData
    {
        public static LegacyApplicationData Instance { get; } = new LegacyApplicationData();

        public string OrganizationId { get; set; }

        public LegacyApplicationType ApplicationType { get; set; }

        /// <summary>Folder of the legacy application's programs; by default the program's own folder.</summary>
        public string LegacyApplicationPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public string LogicalPath { get; private set; }

        public string DatabaseName { get; private set; }

        public void SetConnectionInformation(string logicalPath, string databaseName)
        {
            LogicalPath = logicalPath;
            DatabaseName = databaseName;
        }

        /// <summary>"DORRINEX" and "Tsenit" as the client configurations name them; anything else is Unknown.</summary>
        public static LegacyApplicationType ResolveApplicationType(string clientType)
        {
            switch (clientType)
            {
                case "DORRINEX": return LegacyApplicationType.Dorrinex;
                case "Tsenit": return LegacyApplicationType.Tsenit;
                default: return LegacyApplicationType.Unknown;
            }
        }

        /// <summary>
        /// "&lt;logicalPath&gt;|&lt;dbName&gt;" gives both; "…DataPath=&lt;dir&gt;" gives the folder and no name.
        /// </summary>
        public static bool ResolveConnectionString(string applicationData, out string logicalPath, out string dbName)
        {
            logicalPath = string.Empty;
            dbName = string.Empty;
            if (applicationData == null) return false;

            if (applicationData.Contains("|"))
            {
                var parts = applicationData.Split('|');
                if (parts.Length != 2) return false;
                logicalPath = parts[0];
                dbName = parts[1];
                return true;
            }

            const string key = "DataPath=";
            int index = applicationData.IndexOf(key, StringComparison.Ordinal);
            if (index < 0) return false;
            logicalPath = applicationData.Substring(index + key.Length);
            return true;
        }
    }
}
