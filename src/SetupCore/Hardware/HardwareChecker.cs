/*
 * Queries Win32_PnPEntity through the CIM helper on a background task, maps each instance to a
 * Device and logs the count. A device with no HardwareID array gets an empty array, so InfChecker
 * can intersect it without a null check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SetupCore.Interfaces.Cim;
using SetupCore.Interfaces.Hardware;
using SetupCore.Interfaces.Logging;

namespace SetupCore.Hardware
{
    /// <summary>
    /// The Plug and Play devices of the machine (Win32_PnPEntity).
    /// </summary>
    public class HardwareChecker : IHardwareChecker
    {
        private readonly ILogger _logger;
        private readonly ICimHelper _cimHelper;

        public HardwareChecker(ILogger logger, ICimHelper cimHelper)
        {
            _logger = logger;
            _cimHelper = cimHelper;
        }

        public Task<IEnumerable<IDevice>> GetDevicesAsync()
        {
            return Task.Run(() =>
            {
                var devices = _cimHelper.GetInstances(@"root\cimv2", "Win32_PnPEntity")
                    .Select(d => (IDevice)new Device(d["DeviceID"] as string, d["Name"] as string, d["HardwareID"] as string[] ?? new string[0]))
                    .ToList();
                _logger.Info($"Found {devices.Count} devices.");
                return (IEnumerable<IDevice>)devices;
            });
        }
    }
}
