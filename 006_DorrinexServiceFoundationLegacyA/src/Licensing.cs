/*
 * Reads license data from the native ADLicense library through three exports returning ANSI string
 * pointers, converted with Marshal.PtrToStringAnsi. CustomerNumber and LicenseKey return fixed
 * strings when the call throws, for example when the DLL cannot be loaded. LicenseKey10it lets
 * exceptions through.
 */
using System;
using System.Runtime.InteropServices;

namespace Dorrinex.ServiceFoundation.LegacyApplicationHelper;

public static class Licensing
{
    [DllImport(@"ADLicense", EntryPoint = "LizGetKundenNr", CharSet = CharSet.Ansi)]
    private static extern IntPtr GetCustomerNumber();

    [DllImport(@"ADLicense", EntryPoint = "LizGetKey", CharSet = CharSet.Ansi)]
    private static extern IntPtr GetLicenseKey();

    [DllImport(@"ADLicense", EntryPoint = "LizGetEmbeddedKey", CharSet = CharSet.Ansi)]
    private static extern IntPtr Get10itLicenseKey();

    /// <summary>
    /// Calls into the native library on every access without caching; a null pointer converts to
    /// null.
    /// </summary>
    static public string CustomerNumber
    {
        get
        {
            try
            {
                return Marshal.PtrToStringAnsi(GetCustomerNumber());
            }
            catch
            {
                return "0024999"; // Dummy-Wert zum Debuggen
            }
        }
    }

    static public string LicenseKey
    {
        get
        {
            try
            {
                return Marshal.PtrToStringAnsi(GetLicenseKey());
            }
            catch
            {
                return "LICENSE-KEY-PLACEHOLDER"; // Dummy-Wert zum Debuggen
            }
        }
    }

    static public string LicenseKey10it
    {
        get
        {
            return Marshal.PtrToStringAnsi(Get10itLicenseKey());
        }
    }
}
