/*
 * On a background task, offers the INF to the native installer for each hardware ID it lists. Only
 * if no device took the INF is it added to the driver store, and a failure there throws a
 * SetupException. The returned bool is true when any successful step asked for a reboot.
 */
using System.Threading.Tasks;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Driver;
using SetupCore.Interfaces.Inf;
using SetupCore.Interfaces.Logging;

namespace SetupCore.Driver
{
    /// <summary>
    /// Installs the INF on every present device it matches; with none, stages it in the driver
    /// store so Windows uses it when such a device appears.
    /// </summary>
    public class DriverInstaller : IDriverInstaller
    {
        private readonly ILogger _logger;
        private readonly INativeDriverInstaller _nativeDriverInstaller;

        public DriverInstaller(ILogger logger, INativeDriverInstaller nativeDriverInstaller)
        {
            _logger = logger;
            _nativeDriverInstaller = nativeDriverInstaller;
        }

        public Task<bool> InstallDriverAsync(IInfDocument infDocument, bool forceOnDevice)
        {
            return Task.Run(() =>
            {
                var needReboot = false;
                var installedOnDevice = false;
                // Every hardware ID is tried, even after one succeeds, so each matching kind of
                // device gets the driver.
                foreach (var hardwareId in infDocument.HardwareIds)
                {
                    if (_nativeDriverInstaller.UpdateDriverForPlugAndPlayDevices(hardwareId, infDocument.Path, forceOnDevice, out var reboot))
                    {
                        _logger.Info($"Driver installed on devices {hardwareId}.");
                        installedOnDevice = true;
                        // OR-ing the flags means a single reboot request among several IDs is
                        // enough to return true.
                        needReboot |= reboot;
                    }
                }

                // Also taken when HardwareIds is empty.
                if (!installedOnDevice)
                {
                    _logger.Info($"No device matches {infDocument.InfFileName}; adding it to the driver store.");
                    if (!_nativeDriverInstaller.DiInstallDriver(infDocument.Path, out var reboot))
                    {
                        throw new SetupException(InternalErrorCode.DriverInstaller_InstallationFailed, $"Adding {infDocument.Path} to the driver store failed.");
                    }

                    needReboot |= reboot;
                }

                return needReboot;
            });
        }
    }
}
