/*
 * Writes a plain-text inventory report to the console in five headed sections: system facts,
 * security controls, services, remote connection activity and PowerShell executions. Each section
 * calls its static info class in turn and prints every returned item as one line of labelled
 * fields, so the order of calls here fixes the report's layout. Only the PowerShell query is
 * asynchronous, which is why Main is async.
 */
using System;
using System.Threading.Tasks;

public class Program
{
    // Prints a plain-text report of every inventory call.
    public static async Task Main()
    {
        Console.WriteLine("== System ==");
        Console.WriteLine($"Host name: {SystemInfo.GetHostName()}");
        // When no addresses are returned, the label is followed by nothing, because string.Join
        // over no items gives an empty string.
        Console.WriteLine($"IP addresses: {string.Join(", ", SystemInfo.GetIPAddresses())}");
        Console.WriteLine($"MAC addresses: {string.Join(", ", SystemInfo.GetMACAddresses())}");
        Console.WriteLine($"Domain: {SystemInfo.GetDomain()}");
        Console.WriteLine($"System users: {string.Join(", ", SystemInfo.GetSystemUsers())}");
        Console.WriteLine($"Current user: {SystemInfo.GetCurrentUser()}");
        Console.WriteLine($"Latest security update: {SystemInfo.GetLatestSecurityUpdateStatus()}");
        Console.WriteLine($"Security updates: {SystemInfo.GetSecurityUpdatesNotInstalledCount()}");
        Console.WriteLine($"Windows activation: {SystemInfo.GetWindowsActivationStatus()}");
        Console.WriteLine($"Windows name: {SystemInfo.GetWindowsName()}");
        Console.WriteLine($"Windows version: {SystemInfo.GetWindowsVersion()}");
        Console.WriteLine($"Default browser: {SystemInfo.GetDefaultBrowser()}");

        Console.WriteLine("== Security controls ==");
        foreach (var control in SecurityControlInfo.GetSecurityControls())
        {
            Console.WriteLine($"{control.Name}: {(control.IsInstalled ? "Installed" : "Not installed")}");
        }

        Console.WriteLine("== Services ==");
        foreach (var service in ServiceInfo.GetServices())
        {
            // A null field prints as nothing, so a service without a description shows
            // "Description: ;" followed by its status.
            Console.WriteLine($"Name: {service.Name}; Description: {service.Description}; Status: {service.Status}; Startup type: {service.StartupType}; Log on as: {service.LogOnAs}");
        }

        Console.WriteLine("== Remote connection activity ==");
        foreach (var activity in RemoteConnectionActivityInfo.GetRemoteConnectionActivities())
        {
            Console.WriteLine($"User: {activity.User}; Domain: {activity.Domain}; Date: {activity.DateTime}; IP: {activity.IP}; Service: {activity.Service}");
        }

        Console.WriteLine("== PowerShell executions ==");
        // The whole PowerShell list is awaited before its first line prints. Nothing in Main
        // catches, so a call that throws ends the report at that section.
        foreach (var execution in await PowerShellExecutionInfo.GetPowerShellExecutionsAsync())
        {
            Console.WriteLine($"Process: {execution.ProcessName}; User: {execution.Username}; Type: {execution.Type}; Date: {execution.DateTime}; Path: {execution.Path}; Content: {execution.Content}");
        }
    }
}
