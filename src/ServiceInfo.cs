/*
 * Lists every Windows service that WMI reports through Win32_Service, copying its name,
 * description, state, start mode and logon account into one record each.
 */
using System;
using System.Collections.Generic;
using System.Management;

public class ServiceInfo
    {
    public string Name { get; set; }
    public string Description { get; set; }
    public string Status { get; set; }
    public string StartupType { get; set; }
    public string LogOnAs { get; set; }

    public static List<ServiceInfo> GetServices()
        {
        var services = new List<ServiceInfo>();

        try
            {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service"))
                {
                foreach (ManagementObject service in searcher.Get())
                    {
                    // The WMI property names differ from the record's: State becomes Status,
                    // StartMode becomes StartupType and StartName becomes LogOnAs; a missing value
                    // stays null.
                    services.Add(new ServiceInfo
                        {
                        Name = service["Name"]?.ToString(),
                        Description = service["Description"]?.ToString(),
                        Status = service["State"]?.ToString(),
                        StartupType = service["StartMode"]?.ToString(),
                        LogOnAs = service["StartName"]?.ToString()
                        });
                    }
                }
            }
        catch (Exception ex)
            {
            // A failed query is only printed, and the services read before the failure are still
            // returned.
            Console.WriteLine($"Error retrieving services: {ex.Message}");
            }

        return services;
        }
    }
