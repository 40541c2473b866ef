/*
 * Reports whether an INF applies to this machine: it fetches all devices and returns true if any
 * device shares at least one hardware ID with the INF.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SetupCore.Interfaces.Hardware;
using SetupCore.Interfaces.Inf;
using SetupCore.Interfaces.Logging;

namespace SetupCore.Inf
{
    public class InfChecker : IInfChecker
    {
        private readonly ILogger _logger;
        private readonly IHardwareChecker _hardwareChecker;

        public InfChecker(ILogger logger, IHardwareChecker hardwareChecker)
        {
            _logger = logger;
            _hardwareChecker = hardwareChecker;
        }

        public async Task<bool> IsDevicePresentAsync(IInfDocument infDocument)
        {
            var devices = await _hardwareChecker.GetDevicesAsync();
            // Comparison ignores case, so PCI\VEN_ABCD on the device matches pci\ven_abcd in the
            // INF.
            var present = devices.Any(d => d.HardwareIds.Intersect(infDocument.HardwareIds, StringComparer.OrdinalIgnoreCase).Any());
            _logger.Info($"Device matching {infDocument.InfFileName} present: {present}");
            return present;
        }
    }
}
