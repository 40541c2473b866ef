// Stand-in for Windows itself, which does not run here: the state the other stand-ins in this
// folder share (devices, driver store, global atoms, app packages, recovery images). Devices come
// from this machine's PCI bus; a test may add its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SetupCore
{
    public class HostDevice
    {
        public HostDevice(string deviceId, string name, string[] hardwareIds, string driverInf)
        {
            DeviceId = deviceId;
            Name = name;
            HardwareIds = hardwareIds;
            DriverInf = driverInf;
        }

        public string DeviceId { get; }

        public string Name { get; }

        public string[] HardwareIds { get; }

        /// <summary>
        /// The driver bound to the device, null when none is.
        /// </summary>
        public string DriverInf { get; set; }
    }

    public static class WindowsHost
    {
        public static readonly List<HostDevice> Devices = ReadPciDevices();
        public static readonly HashSet<string> DriverStore = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static readonly HashSet<string> Atoms = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, string> Packages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static readonly HashSet<string> ProvisionedPackages = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static readonly List<Dictionary<string, object>> Partitions = new List<Dictionary<string, object>>();
        public static readonly Dictionary<string, List<string>> ImageDrivers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        public static bool RestartRequested;

        private static List<HostDevice> ReadPciDevices()
        {
            const string bus = "/sys/bus/pci/devices";
            if (!Directory.Exists(bus))
            {
                return new List<HostDevice>();
            }

            return Directory.GetDirectories(bus).Select(dir =>
            {
                string Read(string name) => File.Exists(Path.Combine(dir, name)) ? File.ReadAllText(Path.Combine(dir, name)).Trim().Replace("0x", string.Empty).ToUpperInvariant() : string.Empty;
                var id = $"PCI\\VEN_{Read("vendor")}&DEV_{Read("device")}";
                // This stub gives each device three IDs, the class code among them, whereas
                // Windows lists more vendor, device, subsystem and revision combinations as
                // hardware IDs and puts class codes among the compatible IDs.
                var hardwareIds = new[] { $"{id}&SUBSYS_{Read("subsystem_device")}{Read("subsystem_vendor")}&REV_{Read("revision")}", id, $"{id}&CC_{Read("class")}" };
                var driver = Path.Combine(dir, "driver");
                return new HostDevice(hardwareIds[0] + "\\" + Path.GetFileName(dir), "PCI device " + Path.GetFileName(dir), hardwareIds, Directory.Exists(driver) ? new DirectoryInfo(driver).Name : null);
            }).ToList();
        }
    }
}
