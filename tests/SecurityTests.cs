/*
 * Runs xUnit tests of the report and the info classes against a sample store under the test output
 * folder. The store holds a registry, event log XML files and a WMI repository file, each located
 * through an environment variable that SampleStoreTests sets before every test. Tests that need
 * another store point one variable at a temporary path, either a file they write or a path that
 * does not exist. The next test's constructor puts the sample paths back. Most expected values are
 * the contents of the sample store.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading.Tasks;
using Xunit;

// The stores are named by process-wide environment variables, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SampleStoreTests
{
    /// <summary>
    /// Resolved against the test binaries' folder, so the sample store has to be present there.
    /// </summary>
    protected static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");

    /// <summary>
    /// xUnit builds a new instance for each test, so this constructor points all three variables
    /// back at the sample store before every test, undoing any redirection left by the previous
    /// one.
    /// </summary>
    protected SampleStoreTests()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Sample, "registry"));
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Sample, "eventlog"));
        Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(Sample, "wmi.mof"));
    }

    /// <summary>
    /// Each call nests the name in a new GUID-named folder so paths never collide. The folder is
    /// not created here: a test that writes a file must create it, while a test that only sets a
    /// variable gets a store that does not exist.
    /// </summary>
    protected static string TempPath(string name)
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
    }
}

public class ReportTests : SampleStoreTests
{
    [Fact]
    public async Task MainPrintsEverySectionFromTheStores()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured, and the original writer is restored in finally, so a Main
        // that throws does not leave later tests writing into this StringWriter.
        Console.SetOut(output);
        try
        {
            await Program.Main();
        }
        finally
        {
            Console.SetOut(console);
        }

        var report = output.ToString();
        Assert.All(new[] { "System", "Security controls", "Services", "Remote connection activity", "PowerShell executions" }, heading => Assert.Contains($"== {heading} ==", report));
        // Compared with a live call rather than a fixed name, because the host name comes from the
        // machine, not from the sample store.
        Assert.Contains($"Host name: {SystemInfo.GetHostName()}", report);
        Assert.Contains("System users: Administrator, alice", report);
        Assert.Contains("Windows version: 10.0.19045", report);
        Assert.Contains(@"Default browser: c:\program files\mozilla firefox\firefox.exe", report);
        Assert.Contains("Sophos Intercept X: Installed", report);
        // The sample RemoteRegistry service has no description, and its null prints as nothing
        // between the two labels.
        Assert.Contains("Name: RemoteRegistry; Description: ; Status: Stopped", report);
        Assert.Contains("User: alice; Domain: WIN10;", report);
        Assert.Contains(@"User: NT AUTHORITY\SYSTEM; Type: Command;", report);
    }
}

public class SystemInfoTests : SampleStoreTests
{
    [Fact]
    public void NetworkIdentityIsTheMachines()
    {
        // Case is ignored because the host name and Environment.MachineName may differ only in
        // letter case.
        Assert.Equal(Environment.MachineName, SystemInfo.GetHostName(), StringComparer.OrdinalIgnoreCase);
        Assert.NotEmpty(SystemInfo.GetIPAddresses());
        // Every address must parse as IPv4, so the list is expected to hold no IPv6 entries.
        Assert.All(SystemInfo.GetIPAddresses(), ip => Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(ip).AddressFamily));
        // The current user only has to be a suffix of the full identity name, which is written in
        // the form DOMAIN\name.
        Assert.EndsWith(SystemInfo.GetCurrentUser(), WindowsIdentity.GetCurrent().Name);
    }

    [Fact]
    public void DefaultBrowserIsTheExePathOfTheOpenCommand()
    {
        Assert.Equal(@"c:\program files\mozilla firefox\firefox.exe", SystemInfo.GetDefaultBrowser());

        // The default value of the open command is saved before the HTTP tree is deleted, and
        // finally writes it back so later tests still find the sample browser.
        var command = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command").GetValue(null);
        Registry.ClassesRoot.DeleteSubKeyTree("HTTP");
        try
        {
            // With the HTTP key gone, the browser reads as an empty string rather than an error
            // text.
            Assert.Equal("", SystemInfo.GetDefaultBrowser());
        }
        finally
        {
            Registry.ClassesRoot.CreateSubKey(@"HTTP\shell\open\command").SetValue(null, command);
        }
    }

    [Fact]
    public void WmiValuesComeFromTheRepository()
    {
        Assert.Equal(new[] { "Administrator", "alice" }, SystemInfo.GetSystemUsers());
        Assert.Equal("Installed", SystemInfo.GetLatestSecurityUpdateStatus());
        Assert.Equal(2, SystemInfo.GetSecurityUpdatesNotInstalledCount());
        Assert.Equal("Activated", SystemInfo.GetWindowsActivationStatus());
        Assert.Equal("Microsoft Windows 10 Pro", SystemInfo.GetWindowsName());
        Assert.Equal("10.0.19045", SystemInfo.GetWindowsVersion());
    }

    [Fact]
    public void ActivationNeedsAProductWithKeyAndLicence()
    {
        var repository = TempPath("wmi.mof");
        Directory.CreateDirectory(Path.GetDirectoryName(repository));
        // The first product has a key but LicenseStatus 5, and the second has LicenseStatus 1 but
        // no PartialProductKey. No single product carries both, so the status must read Not
        // Activated.
        File.WriteAllText(repository, "instance of SoftwareLicensingProduct\n{\n    PartialProductKey = \"3V66T\";\n    LicenseStatus = 5;\n};\ninstance of SoftwareLicensingProduct\n{\n    LicenseStatus = 1;\n};\n");
        Environment.SetEnvironmentVariable("WMI_REPOSITORY", repository);

        Assert.Equal("Not Activated", SystemInfo.GetWindowsActivationStatus());
    }

    [Fact]
    public void WithoutRepositoryWmiCallsReportErrors()
    {
        // The GUID folder does not exist, so the stub throws "WMI repository not found" for every
        // query. The string methods turn this into one "Error: " text, the count becomes -1 and
        // the service list comes back empty.
        Environment.SetEnvironmentVariable("WMI_REPOSITORY", TempPath("wmi.mof"));

        Assert.StartsWith("Error: ", SystemInfo.GetSystemUsers().Single());
        Assert.StartsWith("Error: ", SystemInfo.GetLatestSecurityUpdateStatus());
        Assert.Equal(-1, SystemInfo.GetSecurityUpdatesNotInstalledCount());
        Assert.StartsWith("Error: ", SystemInfo.GetWindowsActivationStatus());
        Assert.StartsWith("Error: ", SystemInfo.GetWindowsName());
        Assert.StartsWith("Error: ", SystemInfo.GetWindowsVersion());
        Assert.Empty(ServiceInfo.GetServices());
    }
}

public class InventoryTests : SampleStoreTests
{
    [Fact]
    public void SecurityControlsKeepTheirOrderAndFindTheVendorKeys()
    {
        var controls = SecurityControlInfo.GetSecurityControls();

        // Twenty controls come back in a fixed order, and only the two Sophos entries find their
        // keys in the sample registry.
        Assert.Equal(20, controls.Count);
        Assert.Equal("Windows Defender", controls.First().Name);
        Assert.Equal("Wazuh", controls.Last().Name);
        Assert.Equal(new[] { "Sophos", "Sophos Intercept X" }, controls.Where(control => control.IsInstalled).Select(control => control.Name));
    }

    [Fact]
    public void ServicesCarryEveryField()
    {
        var services = ServiceInfo.GetServices();

        // Services come back in the order of their instances in the sample repository.
        Assert.Equal(new[] { "WinDefend", "Spooler", "RemoteRegistry" }, services.Select(service => service.Name));
        Assert.Equal(new[] { "Running", "Auto", "LocalSystem" }, new[] { services[0].Status, services[0].StartupType, services[0].LogOnAs });
        Assert.StartsWith("Helps protect", services[0].Description);
        // The sample RemoteRegistry instance sets no Description, so the stub's indexer gives
        // null.
        Assert.Null(services[2].Description);
        Assert.Equal(@"NT AUTHORITY\LocalService", services[2].LogOnAs);
    }

    [Fact]
    public void LogonsAreReadFromTheirPositions()
    {
        var activities = RemoteConnectionActivityInfo.GetRemoteConnectionActivities();

        Assert.Equal(3, activities.Count);
        Assert.Equal(new[] { "alice", "WIN10", "198.51.100.7", "-" }, new[] { activities[0].User, activities[0].Domain, activities[0].IP, activities[0].Service });
        Assert.Equal(new[] { "Administrator", "CORP", "198.51.100.23", "-" }, new[] { activities[1].User, activities[1].Domain, activities[1].IP, activities[1].Service });
        // The third sample logon lacks the data this test expects at those positions, so each
        // field falls back to "Unknown".
        Assert.Equal(new[] { "Unknown", "Unknown", "Unknown", "Unknown" }, new[] { activities[2].User, activities[2].Domain, activities[2].IP, activities[2].Service });
    }

    [Fact]
    public async Task PowerShellExecutionsComeFromScriptAndCommandEvents()
    {
        var executions = await PowerShellExecutionInfo.GetPowerShellExecutionsAsync();

        Assert.Equal(2, executions.Count);
        Assert.Equal(new[] { "Command", "Script" }, executions.Select(execution => execution.Type));
        Assert.All(executions, execution => Assert.Equal("Microsoft-Windows-PowerShell", execution.ProcessName));
        // Compared in UTC because the stub converts TimeCreated to local time, so the sample's
        // 09:30 UTC would otherwise shift with the machine's zone.
        Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), executions[0].DateTime.ToUniversalTime());
        // The second event names no user, so UserId is null and the name reads "Unknown". Likewise
        // it has no script path, which reads "N/A".
        Assert.Equal(new[] { @"NT AUTHORITY\SYSTEM", "Unknown" }, executions.Select(execution => execution.Username));
        Assert.Equal(new[] { @"C:\Scripts\check.ps1", "N/A" }, executions.Select(execution => execution.Path));
        Assert.Equal("Creating Scriptblock text (1 of 1): Get-Service WinDefend", executions[0].Content);
    }

    [Fact]
    public async Task WithoutPowerShellLogNoExecutions()
    {
        // The event log folder does not exist, so the stub reader throws FileNotFoundException.
        // The call is expected to return an empty list instead of letting it escape.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + TempPath("eventlog"));

        Assert.Empty(await PowerShellExecutionInfo.GetPowerShellExecutionsAsync());
    }
}
