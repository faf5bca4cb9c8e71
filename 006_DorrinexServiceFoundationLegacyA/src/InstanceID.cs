/*
 * Gives each executable a GUID kept in HKLM under the Scheduler Server key, in a subkey named
 * after the executable's path. RegisterInstanceID has to run first: it reads the stored InstanceID
 * or creates one and sets Value. A new ID is random for version 2.0 and otherwise an MD5 of
 * machine GUID, host name and executable path, and is stored with a creation time and a version.
 * Calculate only returns Value. When registry access is denied, the finally block falls back to
 * CalculateV1 in memory. Machine facts are cached in static fields after their first lookup.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Dorrinex.ServiceFoundation.LegacyApplicationHelper;

public static class InstanceID
{
    [DllImport("extsetup", CharSet = CharSet.Ansi)]
    public static extern void SetCollectErrors(bool bCollectErrors, bool bRemoveErrorLog);

    /// <summary>
    /// Lazy caches filled by the Get* helpers on first use; a lookup that yields null is repeated
    /// on the next call.
    /// </summary>
    static private string? _customerNumber = null;
    static private string? _hostName = null;
    static private string? _executablePath = null;
    static private string? _macAddress = null;
    static private string? _machineGuid = null;
    /// <summary>
    /// The lowercase key string that CalculateV1 last hashed; stays null until CalculateV1 runs,
    /// and Key exposes it.
    /// </summary>
    static private string? _key = null;

    /// <summary>
    /// Stays Guid.Empty until RegisterInstanceID reads, creates or falls back to an ID; failure
    /// paths leave it as it was.
    /// </summary>
    public static Guid Value { get; private set; }

    public static string Key
    {
        get { return _key; }
    }

    /// <summary>
    /// Concatenated with the executable path for Registry.GetValue, e.g.
    /// HKEY_LOCAL_MACHINE\SOFTWARE\DORRINEX\Scheduler Server\C:/App/svc.exe; REGKEY alone is
    /// relative to Registry.LocalMachine in CreateSubKey.
    /// </summary>
    static string HKLM = @"HKEY_LOCAL_MACHINE\";
    static string REGKEY = @"SOFTWARE\DORRINEX\Scheduler Server\";
    static string INSTANCE_ID = @"InstanceID";

    /// <summary>
    /// Codes written to returnCode; WARNING_CANT_ACCESS_REGISTRY is the only one that triggers the
    /// in-memory fallback in RegisterInstanceID's finally block.
    /// </summary>
    static int OK = 0;
    static int ERROR = -1;
    static int ERROR_REGKEY_NOT_FOUND = -10;
    static int ERROR_CANT_CREATE_REGKEY = -11;
    static int ERROR_CANT_CREATE_REGVALUE = -12;
    static int ERROR_WRONG_FORMAT = -13;
    public static int WARNING_CANT_ACCESS_REGISTRY = -14;

    /// <summary>
    /// Computes nothing: it traces and throws FormatException while Value is still empty, so
    /// RegisterInstanceID must have succeeded or fallen back first.
    /// </summary>
    public static Guid Calculate()
    {
        if (Value == Guid.Empty) { 
            string msg = @"InstanceID is empty. Must me initialized from registry first.";
            Static.Trace.TraceEvent(TraceEventType.Error, 0, msg);
            throw new FormatException(msg);
        }

        return Value;
    }
    /// <summary>
    /// Deterministic for a given machine, host and executable, so the same GUID comes back on every
    /// run; errors are traced and rethrown to the caller.
    /// </summary>
    static Guid CalculateV1()
    {
        try
        {
            SetCollectErrors(true, false);

            GetCustomerNumber();
            // Example: machine GUID "AB12", host "PC1", path "C:\App\Svc.exe" give
            // "ab12||pc1||c:\app\svc.exe"; a null part becomes an empty segment.
            _key = $"{GetMachineGuid()}||{GetHostName()}||{GetExecutablePath()}";
            _key = _key.ToLower();

            // MD5 gives 16 bytes, which GetMD5Hash renders as "9E-10-...". Removing the dashes
            // leaves 32 hex digits, which Guid.Parse accepts.
            return Guid.Parse(GetMD5Hash(_key).Replace("-", ""));
        }
        catch (Exception ex)
        {
            Static.Trace.TraceEvent(TraceEventType.Error, 0, "{0} bei der Ermittlung der InstanceID: {1} bei {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            throw;
        }
    }

    static string? GetCustomerNumber()
    {
        if (_customerNumber == null)
            _customerNumber = Licensing.CustomerNumber;
        return _customerNumber;
    }

    static string? GetHostName()
    {
        if (_hostName == null)
            _hostName = SystemInformation.ComputerName;
        return _hostName;
    }

    static string? GetExecutablePath()
    {
        if (_executablePath == null)
            _executablePath = Process.GetCurrentProcess().MainModule.FileName;
        return _executablePath;
    }

    /// <summary>
    /// Takes the first interface's address; with no interfaces PhysicalAddress.None is used.
    /// </summary>
    static string? GetMACAddress()
    {
        if (_macAddress == null)
        {
            PhysicalAddress address = PhysicalAddress.None;
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (networkInterfaces != null && networkInterfaces.Any())
            {
                address = networkInterfaces.First().GetPhysicalAddress();
            }
            _macAddress = address.ToString();
        }
        return _macAddress;
    }

    /// <summary>
    /// On a 64-bit OS the 64-bit view is opened explicitly, so a 32-bit process reads the native
    /// MachineGuid and not a redirected copy.
    /// </summary>
    static string? GetMachineGuid()
    {
        if (_machineGuid == null)
        {
            RegistryKey localMachineX64View;
            if (Environment.Is64BitOperatingSystem)
                localMachineX64View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            else
                localMachineX64View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            using (localMachineX64View)
            using (RegistryKey? cryptography = localMachineX64View.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                _machineGuid = cryptography.GetValue(@"MachineGuid") as string;
        }
        return _machineGuid;
    }

    /// <summary>
    /// Null or empty input returns an empty string without hashing; the bytes hashed come from
    /// Encoding.Default, so non-ASCII characters map according to that encoding.
    /// </summary>
    static string? GetMD5Hash(string TextToHash)
    {
        if (TextToHash == null || TextToHash.Length == 0)
            return string.Empty;

        using MD5CryptoServiceProvider md5Obj = new MD5CryptoServiceProvider();
        byte[] bytesToHash = Encoding.Default.GetBytes(TextToHash);
        bytesToHash = md5Obj.ComputeHash(bytesToHash);

        return BitConverter.ToString(bytesToHash);
    }

    /// <summary>
    /// Returns true only when a new ID was written. Reading an existing ID sets Value and
    /// returnCode OK but still returns false, so returnCode tells a successful read from a failure.
    /// </summary>
    static public bool RegisterInstanceID(double version, out int returnCode, out string returnMessage)
    {
        bool result = false;
        returnCode = ERROR;
        returnMessage = "";

        try
        {
            // Backslashes would nest subkeys, so they become slashes, which are legal in key
            // names; "C:\App\svc.exe" becomes the single subkey "C:/App/svc.exe".
            string executablePath = GetExecutablePath().Replace(@"\", "/");
            // GetValue returns this sentinel when the key exists but the value does not, and null
            // when the key is missing; both lead to the create branch.
            object dummy = new object();
            object instanceIdFromRegistry = Microsoft.Win32.Registry.GetValue(HKLM + REGKEY + executablePath, INSTANCE_ID, dummy);


            if (instanceIdFromRegistry != dummy && instanceIdFromRegistry != null)
            {
                // Only string values are parsed; any other type or an unparsable string gives
                // ERROR_WRONG_FORMAT and the stored value is left untouched.
                if (instanceIdFromRegistry is string instanceIDAsString)
                {
                    try
                    {
                        Value = Guid.Parse(instanceIDAsString);
                        returnCode = OK;
                        Static.Trace.TraceInformation("InstanceID from registry: " + instanceIDAsString);
                    }
                    catch (Exception ex)
                    {
                        returnMessage = string.Format("InstanceID \"{0}\" from registry with unknown format: {1}", instanceIdFromRegistry, ex.ToString());
                        returnCode = ERROR_WRONG_FORMAT;
                        Static.Trace.TraceEvent(TraceEventType.Error, returnCode, returnMessage);
                    }
                }
                else
                {
                    returnMessage = string.Format("InstanceID \"{0}\"from registry with unexpected type {1}", instanceIdFromRegistry, instanceIdFromRegistry.GetType().FullName);
                    returnCode = ERROR_WRONG_FORMAT;
                    Static.Trace.TraceEvent(TraceEventType.Error, returnCode, returnMessage);
                }
            }
            else
            {
                try
                {
                    // CreateSubKey opens the key if it exists and creates it otherwise, so this
                    // branch works on first and later runs.
                    using (RegistryKey baseKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(REGKEY, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (baseKey != null)
                        {
                            try
                            {
                                using (RegistryKey executableKey = baseKey.CreateSubKey(executablePath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                                {
                                    if (executableKey != null)
                                    {
                                        Guid newInstanceID = Guid.Empty;

                                        // Exact comparison: any other version, such as 2.1 or 1.5,
                                        // takes the CalculateV1 path and is recorded as 1.0.
                                        if (version == 2.0)   // Neue Version
                                        {
                                            newInstanceID = Guid.NewGuid();
                                        }
                                        else                  // Version 1 (bisher) setzen Version auf '1'
                                        {
                                            newInstanceID = CalculateV1();
                                            version = 1.0;
                                        }

                                        try
                                        {
                                            executableKey.SetValue(INSTANCE_ID, newInstanceID.ToString("D"), RegistryValueKind.String);
                                            executableKey.SetValue(INSTANCE_ID + "_CreatedAt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                            // The en-US culture keeps the stored version as "1.0"
                                            // or "2.0" with a dot, whatever the machine's culture.
                                            executableKey.SetValue(INSTANCE_ID + "_Version", version.ToString("N1", new System.Globalization.CultureInfo("en-US")));
                                            executableKey.Close();

                                            Value = newInstanceID;
                                            returnCode = OK;
                                            Static.Trace.TraceInformation("InstanceID saved to registry: " + newInstanceID.ToString("D") + " (Version " + version.ToString("N1", new System.Globalization.CultureInfo("en-US")) + ")");
                                            result = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            returnMessage = "Can't create values " + INSTANCE_ID + " in RegistryKey " + HKLM + REGKEY + executablePath + ": " + ex.ToString();
                                            returnCode = ERROR_CANT_CREATE_REGVALUE;
                                            Static.Trace.TraceEvent(TraceEventType.Error, returnCode, returnMessage);
                                        }

                                    }
                                    else
                                    {
                                        returnMessage = "RegistryKey " + HKLM + REGKEY + executablePath + " does not exist.";
                                        returnCode = ERROR_REGKEY_NOT_FOUND;
                                        Static.Trace.TraceEvent(TraceEventType.Error, returnCode, returnMessage);
                                    }

                                }
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                returnMessage = "Not authorized to access RegistryKey " + HKLM + REGKEY + executablePath + ": " + ex.ToString();
                                returnCode = WARNING_CANT_ACCESS_REGISTRY;
                                Static.Trace.TraceEvent(TraceEventType.Error, returnCode, returnMessage);
                            }
                            catch (Exception ex)
                            {
                                returnMessage = "Can't open or create RegistryKey " + HKLM + REGKEY + executablePath + ": " + ex.ToString();
                                returnCode = ERROR_CANT_CREATE_REGKEY;
                                Static.Trace.TraceEvent(TraceEventType.Error, returnCode, returnMessage);
                            }
                        }
                        else
                        {
                            returnMessage = "RegistryKey " + HKLM + REGKEY + " does not exist.";
                            returnCode = ERROR_REGKEY_NOT_FOUND;
                            Static.Trace.TraceEvent(TraceEventType.Error, returnCode, returnMessage);
                        }

                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    returnMessage = "Not authorized to access RegistryKey " + HKLM + REGKEY + ": " + ex.ToString();
                    returnCode = WARNING_CANT_ACCESS_REGISTRY;
                    Static.Trace.TraceEvent(TraceEventType.Error, returnCode, returnMessage);
                }
                catch (Exception ex)
                {
                    returnMessage = "Can't open or create RegistryKey " + HKLM + REGKEY + ": " + ex.ToString();
                    returnCode = ERROR_CANT_CREATE_REGKEY;
                    Static.Trace.TraceEvent(TraceEventType.Error, returnCode, returnMessage);
                }
            }
        }
        catch (Exception ex)
        {
            returnMessage = "Error reading or writing InstanceID: " + ex.ToString();
            returnCode = ERROR;
            Static.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, returnCode, returnMessage);
        }
        finally
        {
            // Runs after every path. On access denied, Value is computed by CalculateV1 but not
            // saved; result stays false and returnCode stays the warning. If CalculateV1 throws,
            // returnCode becomes ERROR.
            if (returnCode == WARNING_CANT_ACCESS_REGISTRY)
            {
                try
                {
                    Value = CalculateV1();

                    returnMessage += " => Fallback to InstanceID.CalculateV1()";
                }
                catch (Exception ex2)
                {
                    string msg = "=> Following call of InstanceID.CalculateV1() not successfull. Execution will be terminated with error: " + ex2.ToString();
                    returnMessage += " " + msg;
                    returnCode = ERROR;
                    Static.Trace.TraceEvent(TraceEventType.Error, returnCode, msg);

                    result = false;
                }
            }
        }

        return result;
    }
}
