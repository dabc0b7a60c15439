/*
 * Checks a fixed list of twenty security and logging products for presence on the machine by
 * testing whether a product-specific key exists under HKEY_LOCAL_MACHINE. GetSecurityControls
 * builds the list, then fills IsInstalled for each entry through IsControlInstalled; no value
 * inside any key is read.
 */
using Microsoft.Win32;
using System.Collections.Generic;

public class SecurityControlInfo
{
    public string Name { get; set; }
    public string RegistryPath { get; set; }
    public bool IsInstalled { get; set; }

    public static List<SecurityControlInfo> GetSecurityControls()
    {
        // Paths nest: Trellix sits under the McAfee key and Sophos Intercept X under the Sophos
        // key, so a machine with only "SOFTWARE\McAfee\Endpoint Security" reports both McAfee and
        // Trellix as installed.
        var securityControls = new List<SecurityControlInfo>
        {
            new SecurityControlInfo { Name = "Windows Defender", RegistryPath = @"SOFTWARE\Microsoft\Windows Defender" },
            new SecurityControlInfo { Name = "Symantec Endpoint Protection", RegistryPath = @"SOFTWARE\Symantec\Symantec Endpoint Protection" },
            new SecurityControlInfo { Name = "McAfee", RegistryPath = @"SOFTWARE\McAfee" },
            new SecurityControlInfo { Name = "Kaspersky", RegistryPath = @"SOFTWARE\KasperskyLab" },
            new SecurityControlInfo { Name = "Trend Micro", RegistryPath = @"SOFTWARE\TrendMicro" },
            new SecurityControlInfo { Name = "Sophos", RegistryPath = @"SOFTWARE\Sophos" },
            new SecurityControlInfo { Name = "ESET", RegistryPath = @"SOFTWARE\ESET" },
            new SecurityControlInfo { Name = "Norton", RegistryPath = @"SOFTWARE\Norton" },
            new SecurityControlInfo { Name = "Bitdefender", RegistryPath = @"SOFTWARE\Bitdefender" },
            new SecurityControlInfo { Name = "CrowdStrike", RegistryPath = @"SOFTWARE\CrowdStrike" },
            new SecurityControlInfo { Name = "Carbon Black", RegistryPath = @"SOFTWARE\CarbonBlack" },
            new SecurityControlInfo { Name = "SentinelOne", RegistryPath = @"SOFTWARE\SentinelOne" },
            new SecurityControlInfo { Name = "Palo Alto Networks Cortex XDR", RegistryPath = @"SOFTWARE\Palo Alto Networks" },
            new SecurityControlInfo { Name = "Cisco AMP", RegistryPath = @"SOFTWARE\Cisco AMP" },
            new SecurityControlInfo { Name = "FireEye", RegistryPath = @"SOFTWARE\FireEye" },
            new SecurityControlInfo { Name = "Trellix", RegistryPath = @"SOFTWARE\McAfee\Endpoint Security" },
            new SecurityControlInfo { Name = "Sophos Intercept X", RegistryPath = @"SOFTWARE\Sophos\Intercept X" },
            new SecurityControlInfo { Name = "Splunk", RegistryPath = @"SOFTWARE\Splunk" },
            new SecurityControlInfo { Name = "ELK", RegistryPath = @"SOFTWARE\Elastic" },
            new SecurityControlInfo { Name = "Wazuh", RegistryPath = @"SOFTWARE\Wazuh" }
        };
                
        // Entries keep their listed order, and each one is tested even when an earlier one
        // matched.
        foreach (var control in securityControls)
        {
            control.IsInstalled = IsControlInstalled(control.RegistryPath);
        }

        return securityControls;
    }

    private static bool IsControlInstalled(string registryPath)
    {
        // The lookup uses the registry view of the running process, and OpenSubKey gives null for
        // a missing key; a denied key throws, and the exception propagates out of
        // GetSecurityControls.
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath))
        {
            return key != null;
        }
    }
}
