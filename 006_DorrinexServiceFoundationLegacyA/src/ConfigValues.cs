/*
 * Resolves two scheduler paths and caches each in a static field. Paths passed to
 * SetSchedulerPaths take precedence. Otherwise the first read of SchedulerPath or
 * SchedulerDataPath looks the value up in the registry, switching to the WAC-named value when
 * Licensing.LicenseKey is null or whitespace. ReadRegistry splits a full registry path into key
 * and value name, and retries under WOW6432node. DataPath is only another name for
 * SchedulerDataPath.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Dorrinex.ServiceFoundation.LegacyApplicationHelper;

public class ConfigValues
{
    private static string _schedulerPath;
    private static string _schedulerDataPath;

    [DllImport("extsetup", CharSet = CharSet.Ansi)]
    public static extern bool DestinationManagerGetValue(string key, StringBuilder buffer, int bufferSize);

    /// <summary>
    /// Seeds both caches; a null or whitespace argument leaves that property to fall back to the
    /// registry on its next read.
    /// </summary>
    public static void SetSchedulerPaths(string schedulerPath, string schedulerDataPath)
    {
        _schedulerPath = schedulerPath;
        _schedulerDataPath = schedulerDataPath;
    }

    public static string DataPath
    {
        get { return SchedulerDataPath; }
    }

    public static string SchedulerPath
    {
        get
        {
            // ReadRegistry returns "" when nothing is found, and "" fails this check, so a missing
            // value is looked up again on every access until one exists.
            if (string.IsNullOrWhiteSpace(_schedulerPath))
            {
                string schedulerPath = ReadRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\DORRINEX\Scheduler Server\ZMISUNC");

                // The ZMISUNC result is discarded whenever the license key is blank, and the
                // WACUNC result is kept even if it is empty.
                if (string.IsNullOrWhiteSpace(Licensing.LicenseKey))
                    schedulerPath = ReadRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\DORRINEX\Scheduler Server\WACUNC");

                _schedulerPath = schedulerPath;
            }

            return _schedulerPath;
        }
    }

    public static string SchedulerDataPath
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_schedulerDataPath))
            {
                string schedulerDataPath = ReadRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\DORRINEX\Scheduler Server\DATAPATHUNC");

                if (string.IsNullOrWhiteSpace(Licensing.LicenseKey))
                    schedulerDataPath = ReadRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\DORRINEX\Scheduler Server\WACDATAPATHUNC");

                _schedulerDataPath = schedulerDataPath;
            }

            return _schedulerDataPath;
        }
    }

    private static string ReadRegistry(string registryPath)
    {
        // Example: "HKEY_LOCAL_MACHINE\SOFTWARE\DORRINEX\Scheduler Server\ZMISUNC" splits into key
        // "...\Scheduler Server" and value name "ZMISUNC"; a path with no backslash, or only a
        // leading one, skips the lookup and yields "".
        int lastSlash = registryPath.LastIndexOf('\\');
        if (lastSlash > 0)
        {
            string registryName = registryPath.Substring(0, lastSlash);
            string registryValue = registryPath.Substring(lastSlash + 1);

            object value = Microsoft.Win32.Registry.GetValue(registryName, registryValue, null);

            // Retries under the 32-bit view of HKLM\SOFTWARE, but only for SOFTWARE paths.
            if (value == null && registryName.IndexOf(@"HKEY_LOCAL_MACHINE\SOFTWARE", 0, StringComparison.Ordinal) >= 0)
            {
                registryName = registryName.Replace(@"HKEY_LOCAL_MACHINE\SOFTWARE", @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432node");
                value = Microsoft.Win32.Registry.GetValue(registryName, registryValue, null);
            }

            if (value != null)
                return value.ToString();
        }
        
        return "";
    }
}
