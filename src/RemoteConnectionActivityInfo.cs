/*
 * Turns successful-logon entries (event 4624) in the Security event log into records of user,
 * domain, time, source IP and services. GetRemoteConnectionActivities walks every entry and hands
 * its replacement strings to four small helpers, and each helper reads one fixed position.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;
using System.Security;
using System.Security.Principal;

public class RemoteConnectionActivityInfo
{
    public string User { get; set; }
    public string Domain { get; set; }
    public DateTime DateTime { get; set; }
    public string IP { get; set; }
    public string Service { get; set; }

    public static List<RemoteConnectionActivityInfo> GetRemoteConnectionActivities()
    {
        var activities = new List<RemoteConnectionActivityInfo>();

        try
        {
            using (EventLog eventLog = new EventLog("Security"))
            {
                foreach (EventLogEntry entry in eventLog.Entries)
                {
                    // Every 4624 entry is kept, whatever its logon type, so local logons appear
                    // alongside network ones.
                    if (entry.InstanceId == 4624) // Successful logon event
                    {
                        var activity = new RemoteConnectionActivityInfo
                        {
                            User = GetUserName(entry.ReplacementStrings),
                            Domain = GetDomainName(entry.ReplacementStrings),
                            DateTime = entry.TimeGenerated,
                            IP = GetIpAddress(entry.ReplacementStrings),
                            Service = GetServiceName(entry.ReplacementStrings)
                        };
                        activities.Add(activity);
                    }
                }
            }
        }
        catch (SecurityException)
        {
            // Only a SecurityException is caught here; it appends one row filled with "Error" and
            // the current time to the rows already collected, and other exceptions reach the
            // caller.
            activities.Add(new RemoteConnectionActivityInfo
            {
                User = "Error",
                Domain = "Error",
                DateTime = DateTime.Now,
                IP = "Error",
                Service = "Error"
            });
        }

        return activities;
    }

    private static string GetUserName(string[] eventData)
    {
        // Each helper falls back to "Unknown" when the entry has too few strings; for example, an
        // array of length 5 has no index 5.
        return eventData.Length > 5 ? eventData[5] : "Unknown";
    }

    private static string GetDomainName(string[] eventData)
    {
        return eventData.Length > 6 ? eventData[6] : "Unknown";
    }

    private static string GetIpAddress(string[] eventData)
    {
        return eventData.Length > 18 ? eventData[18] : "Unknown";
    }

    // The TransmittedServices field of the event.
    private static string GetServiceName(string[] eventData)
    {
        return eventData.Length > 13 ? eventData[13] : "Unknown";
    }
}
