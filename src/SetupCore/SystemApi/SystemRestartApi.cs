/*
 * Restarts Windows by calling the Reboot method on each Win32_OperatingSystem instance that CIM
 * returns in root\cimv2. A nonzero return code stops the loop with a SetupException; when no
 * instance is returned, nothing happens and nothing is thrown.
 */
using SetupCore.Interfaces;
using SetupCore.Interfaces.Cim;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.SystemApi;

namespace SetupCore.SystemApi
{
    /// <summary>
    /// Restarts Windows through Win32_OperatingSystem.Reboot.
    /// </summary>
    public class SystemRestartApi : ISystemRestartApi
    {
        private readonly ICimHelper _cimHelper;
        private readonly ILogger _logger;

        public SystemRestartApi(ICimHelper cimHelper, ILogger logger)
        {
            _cimHelper = cimHelper;
            _logger = logger;
        }

        public void Restart()
        {
            _logger.Info("Restarting the system.");
            foreach (var os in _cimHelper.GetInstances(@"root\cimv2", "Win32_OperatingSystem"))
            {
                // Reboot takes no parameters, so the arguments are null; the instance is passed so
                // the method runs on it and not on the class.
                var result = _cimHelper.InvokeMethod(@"root\cimv2", "Win32_OperatingSystem", os, "Reboot", null);
                // 0 means the call succeeded; any other value is put in the message and ends the
                // loop.
                if (result != 0)
                {
                    throw new SetupException(InternalErrorCode.SystemRestart_Failed, $"Restart failed with code {result}");
                }
            }
        }
    }
}
