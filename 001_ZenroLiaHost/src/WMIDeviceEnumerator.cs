/*
 * Lists the names of matching serial adapters through WMI. It scans every Win32_PnPEntity, keeps
 * entries whose DeviceID contains one of the listed hardware IDs regardless of case, and returns
 * the text in the last parentheses of each Name. The async method only moves the blocking query
 * onto the thread pool.
 */
using ZenroLiaLib;
using System.Management;

namespace ZenroLiaHost;

public class WMIDeviceEnumerator : IDeviceEnumerator
{
    private static readonly string[] AdapterHardwareIds = new string[]
    {
        "VID_1A86&PID_7523",
        "VID_1A85&PID_7524",
        "VID_1A86&PID_0001",
    };

    public async Task<IEnumerable<string>> EnumerateDeviceAsync()
    {
        return await Task.Run(() => ScanDeviceByWMI());
    }

    private IEnumerable<string> ScanDeviceByWMI()
    {
        List<string> deviceList = new List<string>();
        using var searcher = new ManagementObjectSearcher(@"SELECT Name, DeviceID FROM Win32_PnPEntity");

        foreach (ManagementBaseObject obj in searcher.Get())
        {
            // Missing properties become empty strings, so an entry without a DeviceID never
            // matches.
            string deviceId = obj.Properties["DeviceID"]?.Value?.ToString() ?? "";
            var nameValue = obj.Properties["Name"]?.Value?.ToString() ?? "";

            if (AdapterHardwareIds.Any(id => deviceId.Contains(id, StringComparison.OrdinalIgnoreCase)))
            {
                int startIndex = nameValue.LastIndexOf('(');
                int endIndex = nameValue.LastIndexOf(')');
                // Needs at least one character between the last "(" and ")"; for example "USB
                // Serial Device (COM5)" yields "COM5", while names with no parentheses or with
                // "()" are skipped.
                if (startIndex >= 0 && endIndex >= 0 && endIndex > startIndex + 1)
                {
                    string extractedContent = nameValue.Substring(startIndex + 1, endIndex - startIndex - 1);
                    deviceList.Add(extractedContent);
                }
            }
        }
        return deviceList.ToArray();
    }
}
