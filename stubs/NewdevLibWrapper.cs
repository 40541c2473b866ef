// Stand-in for newdev.dll, Windows' device installation library: installs an INF on the host
// stand-in's devices (WindowsHost) and stages it in its driver store.
using System;
using System.IO;
using System.Linq;
using SetupCore.Interfaces.Driver;

namespace SetupCore.Driver
{
    public class NewdevLibWrapper : INativeDriverInstaller
    {
        public bool UpdateDriverForPlugAndPlayDevices(string hardwareId, string infPath, bool force, out bool rebootRequired)
        {
            rebootRequired = false;
            var devices = WindowsHost.Devices.Where(d => d.HardwareIds.Contains(hardwareId, StringComparer.OrdinalIgnoreCase)).ToList();
            if (!File.Exists(infPath) || devices.Count == 0)
            {
                return false;
            }

            foreach (var device in devices)
            {
                // Replacing the driver of a device in use takes a restart.
                rebootRequired |= device.DriverInf != null && device.DriverInf != infPath;
                device.DriverInf = infPath;
            }

            WindowsHost.DriverStore.Add(Path.GetFileName(infPath));
            return true;
        }

        public bool DiInstallDriver(string infPath, out bool rebootRequired)
        {
            rebootRequired = false;
            if (!File.Exists(infPath))
            {
                return false;
            }

            WindowsHost.DriverStore.Add(Path.GetFileName(infPath));
            return true;
        }
    }
}
