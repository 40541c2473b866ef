// Stand-in for CIM (WMI), which Windows serves: instances are read from the host stand-in's state
// (WindowsHost) and the methods the setup calls change it.
using System;
using System.Collections.Generic;
using System.Linq;
using SetupCore.Interfaces.Cim;
using SetupCore.Interfaces.Logging;

namespace SetupCore.Cim
{
    public class CimHelper : ICimHelper
    {
        private readonly ILogger _logger;

        public CimHelper(ILogger logger)
        {
            _logger = logger;
        }

        public IEnumerable<IDictionary<string, object>> GetInstances(string cimNamespace, string className)
        {
            _logger.Info($"CIM query {cimNamespace}:{className}");
            switch (className)
            {
                case "Win32_PnPEntity":
                    return WindowsHost.Devices.Select(d => new Dictionary<string, object> { { "DeviceID", d.DeviceId }, { "Name", d.Name }, { "HardwareID", d.HardwareIds } }).ToList();
                case "Win32_OperatingSystem":
                    return new[] { new Dictionary<string, object> { { "Version", Environment.OSVersion.Version.ToString() }, { "BuildNumber", Environment.OSVersion.Version.Build.ToString() } } };
                case "MSFT_Partition":
                    return WindowsHost.Partitions;
                default:
                    // An unknown class gives an empty list here, where CIM reports an invalid
                    // class error.
                    return Enumerable.Empty<IDictionary<string, object>>();
            }
        }

        public uint InvokeMethod(string cimNamespace, string className, IDictionary<string, object> instance, string methodName, IDictionary<string, object> arguments)
        {
            _logger.Info($"CIM method {className}.{methodName}");
            switch ($"{className}.{methodName}")
            {
                case "Win32_OperatingSystem.Reboot":
                    // Only sets a flag, where a real Reboot restarts the machine.
                    WindowsHost.RestartRequested = true;
                    return 0;
                case "MSFT_Partition.AddAccessPath":
                    AccessPaths(instance).Add((string)arguments["AccessPath"]);
                    return 0;
                case "MSFT_Partition.RemoveAccessPath":
                    return AccessPaths(instance).Remove((string)arguments["AccessPath"]) ? 0u : 2u;
                default:
                    return 1;
            }
        }

        private static List<string> AccessPaths(IDictionary<string, object> partition)
        {
            if (!partition.TryGetValue("AccessPaths", out var paths))
            {
                partition["AccessPaths"] = paths = new List<string>();
            }

            return (List<string>)paths;
        }
    }
}
