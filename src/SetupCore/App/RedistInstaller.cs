/*
 * Starts the redistributable installer at the given path on a thread-pool task and turns its exit
 * code into a bool. Any exception from starting or waiting is logged and returned as false instead
 * of being thrown.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using SetupCore.Interfaces.App;
using SetupCore.Interfaces.Logging;

namespace SetupCore.App
{
    /// <summary>
    /// Runs the VC++ redistributable's installer quietly. 0, 3010 (reboot required) and 1638 (a
    /// newer version is installed) count as installed.
    /// </summary>
    public class RedistInstaller : IRedistInstaller
    {
        private readonly ILogger _logger;

        public RedistInstaller(ILogger logger)
        {
            _logger = logger;
        }

        public Task<bool> InstallRedistAsync(string redistPath)
        {
            return Task.Run(() =>
            {
                try
                {
                    // UseShellExecute false starts the file directly as an executable; the
                    // arguments ask for no UI and no automatic restart.
                    using (var process = Process.Start(new ProcessStartInfo(redistPath, "/install /quiet /norestart") { UseShellExecute = false }))
                    {
                        process.WaitForExit();
                        _logger.Info($"{redistPath} exited with code {process.ExitCode}");
                        // Any other code gives false; for example, 1603 returns false.
                        return process.ExitCode == 0 || process.ExitCode == 3010 || process.ExitCode == 1638;
                    }
                }
                catch (System.Exception e)
                {
                    _logger.Error(e, $"Running {redistPath} failed");
                    return false;
                }
            });
        }
    }
}
