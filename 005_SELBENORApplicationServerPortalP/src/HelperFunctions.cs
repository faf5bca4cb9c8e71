/*
 * Static helpers with no shared state: one maps client type text to a ConnectionType, the other
 * splits application data text into a logical path and database name.
 */
using System;
using System.Linq;
using RConnect.Definitions.ResourceConnection;
using SELBENOR.ServiceContract.PortalProcessing;

namespace SELBENOR.ApplicationServer.PortalProcessing
{
    class HelperFunctions
    {

        public static ConnectionType ResolveConnectionType(string clientType)
        {
            var retval = ConnectionType.Dorrinex;

            // Case-sensitive match; any other or null text falls back to Dorrinex.
            switch (clientType)
            {
                case WellKnownClientTypes.Dorrinex:
                    retval = ConnectionType.Dorrinex;
                    break;
                case WellKnownClientTypes.Tsenit:
                    retval = ConnectionType.Tsenit;
                    break;
            }

            return retval;
        }

        public static bool ResolveConnectionString(string applicationData, out string logicalPath, out string dbName)
        {
            var retval = false;

            // Outputs start empty, so every false return leaves both empty.
            logicalPath= String.Empty;
            dbName = String.Empty;

            if (applicationData.Contains("|"))
            {
                var apps = applicationData.Split('|');
                // Only exactly two parts count: "A|B" gives path "A" and name "B", but "A|B|C"
                // returns false.
                if (apps.Length == 2)
                {
                    logicalPath = apps[0];
                    dbName = apps[1];
                    retval = true;
                }
            }
            else if (applicationData.Contains("DataPath="))
            {
                 // Takes everything after the first "DataPath=", so "x;DataPath=D" gives path "D";
                 // dbName stays empty here.
                 logicalPath= applicationData.Substring(applicationData.IndexOf("DataPath=", StringComparison.Ordinal) + "DataPath=".Length);
                retval = true;
            }

            return retval;
        }

    }
}
