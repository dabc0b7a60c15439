/*
 * Reads PowerShell script-block (4104) and module (4103) logging events from the PowerShell
 * operational log and turns each one into a flat record. GetPowerShellExecutionsAsync drives the
 * read loop and calls GetUsername and GetPathFromEvent to get the account name and the script
 * path. Any failure stops reading and returns the records built so far.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Security.Principal;
using System.Threading.Tasks;

public class PowerShellExecutionInfo
{
    public string ProcessName { get; set; }
    public string Username { get; set; }
    public string Type { get; set; }
    public DateTime DateTime { get; set; }
    public string Path { get; set; }
    public string Content { get; set; }

    public static async Task<List<PowerShellExecutionInfo>> GetPowerShellExecutionsAsync()
    {
        var executions = new List<PowerShellExecutionInfo>();
        var logName = "Microsoft-Windows-PowerShell/Operational";

        try
        {
            var eventQuery = new EventLogQuery(logName, PathType.LogName, "*[System/EventID=4104 or System/EventID=4103]");
            using (var reader = new EventLogReader(eventQuery))
            {
                EventRecord eventInstance;
                // Each ReadEvent runs on the thread pool and is awaited before the next one
                // starts, so records keep log order; a null result marks the end of the query.
                while ((eventInstance = await Task.Run(() => reader.ReadEvent())) != null)
                using (eventInstance)
                {
                    var execution = new PowerShellExecutionInfo
                    {
                        ProcessName = eventInstance.ProviderName,
                        Username = GetUsername(eventInstance.UserId),
                        Type = eventInstance.Id == 4104 ? "Command" : "Script",
                        DateTime = eventInstance.TimeCreated ?? DateTime.MinValue,
                        Path = GetPathFromEvent(eventInstance),
                        Content = eventInstance.FormatDescription()
                    };

                    executions.Add(execution);
                }
            }
        }
        catch (Exception ex)
        {
            // The error goes only to the console, so callers cannot tell a failed read from an
            // empty log.
            Console.WriteLine($"Error retrieving PowerShell executions: {ex.Message}");
        }

        return executions;
    }

    private static string GetUsername(SecurityIdentifier sid)
    {
        try
        {
            return sid != null ? sid.Translate(typeof(NTAccount)).ToString() : "Unknown";
        }
        catch
        {
            return "Unknown";
        }
    }

    private static string GetPathFromEvent(EventRecord eventInstance)
    {
        // A 4104 event carries the script path as its fifth data item; "N/A" where there is none.
        var path = eventInstance.Properties.Count > 4 ? eventInstance.Properties[4].Value as string : null;
        return string.IsNullOrEmpty(path) ? "N/A" : path;
    }
}
