/*
 * Runs the client app's installer executable as a separate process. It waits until no process with
 * the watched name is running, copies the installer to a temporary path, runs that copy and blocks
 * until it exits. The folder of the temp path goes to the secure directory factory before the copy
 * is made. A non-zero exit code raises SetupException instead of returning a failed result.
 * Progress is never reported.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using SetupLanbero.Interfaces.Repositories;
using SetupLanbero.Interfaces.SetupProcedures;
using SetupCore;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.SystemApi;

namespace SetupLanbero.SetupProcedures
{
    public class ClientAppSetupProcedure : ISetupProcedure
    {
        private const string ClientAppProcessName = "SkyWebTelemetry";
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly Func<string, ISecureDirectory> _secureDirectoryCreator;
        private IClientAppRepository _clientAppRepository;

        public ClientAppSetupProcedure(
            IClientAppRepository clientAppRepository,
            ILogger logger,
            SetupCore.Interfaces.SystemApi.IFileSystem fileSystem,
            Func<string, ISecureDirectory> secureDirectoryCreator)
        {
            _clientAppRepository = clientAppRepository;
            _logger = logger;
            _fileSystem = fileSystem;
            _secureDirectoryCreator = secureDirectoryCreator;
        }

        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            _logger.Info($"Starting clientApp installation from path --> {_clientAppRepository.ClientAppPackage.ClientAppPath}");

            // The factory gets the folder that holds the temp copy: for C:\Temp\Setup\client.exe
            // it gets C:\Temp\Setup.
            var secureFolderTempPath = _fileSystem.Path.GetDirectoryName(_clientAppRepository.ClientAppPackage.ClientAppTempPath);
            var secureTempPath = _secureDirectoryCreator(secureFolderTempPath).SecurePath;
            
            // Polls every five seconds with no limit, so setup stalls for as long as a matching
            // process stays alive.
            while (IsClientAppProcessExists())
            {
                await Task.Delay(5000);
                _logger.Info($"Waiting for process --> {ClientAppProcessName} ending.");
            }

            // Overwrite is true, so a copy left at the temp path from an earlier run is replaced
            // instead of making Copy throw.
            _fileSystem.File.Copy(_clientAppRepository.ClientAppPackage.ClientAppPath, _clientAppRepository.ClientAppPackage.ClientAppTempPath, true);

            using (var process = new Process())
            {
                // With UseShellExecute false, the file is started directly as an executable, not
                // through shell file associations.
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = _clientAppRepository.ClientAppPackage.ClientAppTempPath,
                    Arguments = string.Empty,
                    UseShellExecute = false
                };
                process.Start();
                // Waits with no timeout and blocks the calling thread until the installer exits.
                process.WaitForExit();
                // Any exit code other than 0, for example 1, is reported as a SetupException that
                // carries that code in its message.
                if (!process.ExitCode.Equals(0))
                {
                    throw new SetupException(
                        InternalErrorCode.ClientAppInstaller_ClientAppInstallationUnknownError,
                        $"Can't run clientApp. Error code from clientApp --> {process.ExitCode}");
                }
            }
            _logger.Info($"Installation the {_clientAppRepository.ClientAppPackage.ClientAppTempPath} successfully finished.");

            return new SetupResult(true, false);
        }

        protected bool IsClientAppProcessExists()
        {
            // GetProcessesByName matches the process name without an extension and returns an
            // empty array when none is running.
            return Process.GetProcessesByName(ClientAppProcessName).Length != 0;
        }
    }
}
