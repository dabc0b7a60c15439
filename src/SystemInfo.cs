/*
 * Gathers host facts from DNS, network interfaces, WMI and the registry through static methods
 * that share no state. The WMI-based methods turn a ManagementException into an "Error: ..."
 * string, or -1 for the update count, instead of throwing, while the DNS and network methods let
 * exceptions through.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;

public class SystemInfo
{
    // Method to get host name
    public static string GetHostName()
    {
        return Dns.GetHostName();
    }

    // Method to get IP addresses
    public static string[] GetIPAddresses()
    {
        // Resolves the machine's own name and keeps only IPv4 addresses, so a host with only IPv6
        // addresses yields an empty array.
        return Dns.GetHostAddresses(Dns.GetHostName())
                  .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                  .Select(ip => ip.ToString())
                  .ToArray();
    }

    // Method to get MAC addresses
    public static string[] GetMACAddresses()
    {
        // Only interfaces that are up are listed; each address is printed as bare hex digits, e.g.
        // "00155D010203", and an interface without a hardware address, such as loopback, adds an
        // empty string.
        return NetworkInterface.GetAllNetworkInterfaces()
                               .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                               .Select(nic => nic.GetPhysicalAddress().ToString())
                               .ToArray();
    }

    // Method to get domain
    public static string GetDomain()
    {
        return IPGlobalProperties.GetIPGlobalProperties().DomainName;
    }

    // Method to get system users
    public static string[] GetSystemUsers()
    {
        try
        {
            string queryString = "SELECT * FROM Win32_UserAccount WHERE LocalAccount = TRUE";
            using (var searcher = new ManagementObjectSearcher(queryString))
            using (var users = searcher.Get())
            {
                // Only local accounts are returned, each by its short name without a machine
                // prefix.
                return users.Cast<ManagementObject>()
                            .Select(mo => mo["Name"].ToString())
                            .ToArray();
            }
        }
        catch (ManagementException ex)
        {
            return new string[] { $"Error: {ex.Message}" };
        }
    }

    // Method to get current user
    public static string GetCurrentUser()
    {
        return Environment.UserName;
    }

    // Method to get the latest security update status
    public static string GetLatestSecurityUpdateStatus()
    {
        try
        {
            string queryString = "SELECT * FROM Win32_QuickFixEngineering WHERE Description = 'Security Update'";
            using (var searcher = new ManagementObjectSearcher(queryString))
            using (var updates = searcher.Get())
            {
                // The sort picks the newest entry, but only its presence decides the result: any
                // installed security update gives "Installed".
                var latestUpdate = updates.Cast<ManagementObject>()
                                          .OrderByDescending(mo => mo["InstalledOn"])
                                          .FirstOrDefault();

                return latestUpdate != null ? "Installed" : "Not Installed";
            }
        }
        catch (ManagementException ex)
        {
            return $"Error: {ex.Message}";
        }
    }

    // Method to get the count of security updates not installed
    public static int GetSecurityUpdatesNotInstalledCount()
    {
        try
        {
            string queryString = "SELECT * FROM Win32_QuickFixEngineering WHERE Description = 'Security Update'";
            using (var searcher = new ManagementObjectSearcher(queryString))
            using (var updates = searcher.Get())
            {
                var securityUpdates = updates.Cast<ManagementObject>();
                // The query lists hotfixes recorded as installed, so the number returned is how
                // many installed security updates WMI reports; zero means none were found.
                return securityUpdates.Count();
            }
        }
        catch (ManagementException)
        {
            // Return -1 to indicate an error occurred
            return -1;
        }
    }

    public static string GetWindowsActivationStatus()
    {
        try
        {
            // Query to check the activation status
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM SoftwareLicensingProduct WHERE PartialProductKey <> NULL AND LicenseStatus = 1"))
            {
                // The query already keeps only licensed products that have a partial key, so the
                // first row found returns "Activated"; the repeated LicenseStatus check reads the
                // value as the uint WMI stores.
                foreach (ManagementObject product in searcher.Get())
                {
                    if (product["LicenseStatus"] != null && (uint)product["LicenseStatus"] == 1)
                    {
                        return "Activated";
                    }
                }
            }

            // If no activated license found
            return "Not Activated";
        }
        catch (ManagementException ex)
        {
            return $"Error: {ex.Message}";
        }
    }

    public static string GetWindowsName()
    {
        try
        {
            // Query to retrieve the operating system name
            string query = "SELECT Caption FROM Win32_OperatingSystem";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                // Win32_OperatingSystem normally holds one instance, so the first row's Caption is
                // returned and "Unknown" covers only an empty result.
                foreach (ManagementObject obj in collection)
                {
                    // Extract and return the operating system caption
                    return obj["Caption"].ToString();
                }

                // If no operating system name found
                return "Unknown";
            }
        }
        catch (ManagementException ex)
        {
            return $"Error: {ex.Message}";
        }
    }

    public static string GetWindowsVersion()
    {
        try
        {
            // Query to retrieve the operating system version
            string query = "SELECT Version FROM Win32_OperatingSystem";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                // This is the same single-row read as GetWindowsName, returning a version string
                // such as "10.0.19045".
                foreach (ManagementObject obj in collection)
                {
                    // Extract and return the operating system version
                    return obj["Version"].ToString();
                }

                // If no operating system version found
                return "Unknown";
            }
        }
        catch (ManagementException ex)
        {
            return $"Error: {ex.Message}";
        }
    }

    public static string GetDefaultBrowser()
    {
        try
        {
            // Read the registry key to get the default browser executable path
            string browserPath = string.Empty;
            using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey("HTTP\\shell\\open\\command", false))
            {
                if (regKey != null)
                {
                    // The default value holds the command used to open http links; it is
                    // lowercased and stripped of quotes, so "C:\Apps\Web\web.exe" -- "%1" becomes
                    // c:\apps\web\web.exe -- %1.
                    browserPath = regKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                    if (!browserPath.EndsWith("exe"))
                    {
                        // Get only the exe path
                        browserPath = browserPath.Substring(0, browserPath.LastIndexOf(".exe") + 4);
                    }
                }
            }
            // An empty string is returned when the key is absent, and any exception, not only a
            // WMI one, becomes an "Error: ..." string.
            return browserPath;
        }
        catch (Exception ex)
        {
            return $"Error: {ex.Message}";
        }
    }
}
