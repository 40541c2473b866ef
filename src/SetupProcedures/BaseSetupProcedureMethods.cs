/*
 * Wraps the installer services for drivers, the UI app package, redistributables and
 * recovery-partition driver injection, and turns their outcomes into SetupResult values for the
 * setup procedures. Methods come in pairs: a result-returning method calls a plain method that
 * logs and then delegates to one injected service. Driver installation and injection catch
 * exceptions and return a failed result with an error code. The app and redistributable methods
 * report a failed install by attaching an error code to a result whose IsSuccessful is still true.
 * The remaining methods let exceptions from the services propagate to the caller.
 */
namespace SetupLanbero.SetupProcedures
{
    using System;
    using System.Threading.Tasks;
    using SetupCore.Interfaces.Extensions;
    using Interfaces.SetupProcedures;
    using SetupCore.Interfaces.App;
    using SetupCore.Interfaces.Driver;
    using SetupCore.Interfaces.DriverInjection;
    using SetupCore.Interfaces.Inf;
    using SetupCore.Interfaces.Logging;
    using SetupCore.Interfaces.SystemApi;

    public class BaseSetupProcedureMethods : IBaseSetupProcedureMethods
    {
        public BaseSetupProcedureMethods(
            ILogger logger,
            IFileSystem fileSystem,
            IInfChecker infChecker,
            IDriverInstaller driverInstaller,
            IDriverInjector driverInjector,
            IAppInstaller appInstaller,
            IRedistInstaller redistInstaller,
            IRegistryApi registryApi)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            _infChecker = infChecker;
            _driverInjector = driverInjector;
            _driverInstaller = driverInstaller;
            _appInstaller = appInstaller;
            _redistInstaller = redistInstaller;
            _registryApi = registryApi;
            // The fields are assigned before the checks, and each dependency goes through
            // ThrowOnNull with its field name, so a missing dependency surfaces at construction
            // instead of at first use.
            _logger.ThrowOnNull(nameof(_logger));
            _fileSystem.ThrowOnNull(nameof(_fileSystem));
            _infChecker.ThrowOnNull(nameof(_infChecker));
            _driverInjector.ThrowOnNull(nameof(_driverInjector));
            _driverInstaller.ThrowOnNull(nameof(_driverInstaller));
            _appInstaller.ThrowOnNull(nameof(_appInstaller));
            _redistInstaller.ThrowOnNull(nameof(_redistInstaller));
            _registryApi.ThrowOnNull(nameof(_registryApi));
        }

        protected readonly ILogger _logger;
        protected readonly IFileSystem _fileSystem;
        protected readonly IInfChecker _infChecker;
        protected readonly IAppInstaller _appInstaller;
        protected readonly IRedistInstaller _redistInstaller;
        protected readonly IDriverInstaller _driverInstaller;
        protected readonly IDriverInjector _driverInjector;
        protected readonly IRegistryApi _registryApi;

        /// <inheritdoc/>
        public async Task<ISetupResult> TryInstallDriver(IInfDocument infDocument, IProgress<int> progress, bool forceOnDevice)
        {
            try
            {
                var needReboot = await InstallDriver(infDocument, progress, forceOnDevice);

                return new SetupResult(true, needReboot);
            }
            catch (SetupCore.SetupException e)
            {
                // A SetupException carries its own InternalErrorCode, which is passed through
                // here. The general catch below maps everything else to Setup_InstallationFailed.
                // In both cases the result says failed and no reboot.
                _logger.Error(e, "Driver installation failed");

                return new SetupResult(false, false, e.InternalErrorCode);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Driver installation failed");

                return new SetupResult(false, false, SetupCore.Interfaces.InternalErrorCode.Setup_InstallationFailed);
            }
        }

        /// <inheritdoc/>
        public async Task<ISetupResult> InstallApp(string msixPath)
        {
            var success = await InstallUi(msixPath);
            if (success)
            {
                return new SetupResult(true, false);
            }

            // IsSuccessful stays true here, and the failure shows only as Ui_InstallationFailed in
            // Errors. FullSetupProcedure checks that code to decide whether redistributables run.
            return new SetupResult(true, false, SetupCore.Interfaces.InternalErrorCode.Ui_InstallationFailed);
        }

        /// <inheritdoc/>
        public async Task<ISetupResult> ProvisionPackageForAllUsers(string packageName, Version version)
        {
            _logger.Info($"Starting provision app package for all users.");
            // There is no try/catch, so an exception from provisioning reaches the caller instead
            // of becoming a result.
            await _appInstaller.ProvisionAppAsync(packageName, version);
            return new SetupResult(true, false);
        }

        /// <inheritdoc/>
        public async Task<ISetupResult> UninstallOldApps(string packageFamilyName)
        {
            var success = true;

            var oldAppIds = _appInstaller.GetOldToolkitAppsExcluding(packageFamilyName);

            // Every old app is attempted even after one fails, because the await runs before the
            // && combines the flags. An empty list leaves success true.
            foreach (var oldAppId in oldAppIds)
            {
                var removeSuccess = await _appInstaller.UninstallAppAsync(oldAppId);
                success = success && removeSuccess;
            }

            if (success)
            {
                return new SetupResult(true, false);
            }

            return new SetupResult(true, false, SetupCore.Interfaces.InternalErrorCode.Ui_UninstallationFailed);
        }

        /// <inheritdoc/>
        public async Task<ISetupResult> TryInstallRedist(string redistPath)
        {
            _logger.Info($"Starting redistributables installation.");
            // InstallRedistributables logs its own start message as well, so this message appears
            // twice per call.
            var installed = await InstallRedistributables(redistPath);
            if (installed)
            {
                return new SetupResult(true, false);
            }

            return new SetupResult(true, false, SetupCore.Interfaces.InternalErrorCode.AppInstaller_RedistributablesUnknownError);
        }

        /// <inheritdoc/>
        public async Task<bool> InstallUi(string msixPath)
        {
            _logger.Info($"Starting UI installation: {msixPath}");
            return await _appInstaller.InstallAppAsync(msixPath);
        }

        /// <inheritdoc/>
        public async Task<bool> InstallRedistributables(string redistPath)
        {
            _logger.Info($"Starting redistributables installation.");
            return await _redistInstaller.InstallRedistAsync(redistPath);
        }

        /// <inheritdoc/>
        public async Task<bool> InstallDriver(IInfDocument infDocument, IProgress<int> progress, bool forceOnDevice)
        {
            // Reports go straight to the given progress, which must not be null: 45 before the
            // installer call and 100 after it returns.
            progress.Report(45);

            _logger.Info($"Starting driver installation: {infDocument.InfFileName}");

            // The returned flag says whether the system needs a reboot; it passes through
            // TryInstallDriver into SetupResult.NeedReboot.
            var needReboot = await _driverInstaller.InstallDriverAsync(infDocument, forceOnDevice);

            _logger.Info($"Successful driver installation. Reboot needed: {needReboot}");

            progress.Report(100);
            return needReboot;
        }

        /// <inheritdoc/>
        public async Task<ISetupResult> TryInjectDrivers(System.Collections.Generic.IEnumerable<string> driversPaths, IProgress<int> injectionProgress)
        {
            try
            {
                await InjectDrivers(driversPaths, injectionProgress);

                return new SetupResult(true, false);
            }
            catch (Exception e)
            {
                // Any exception, SetupException included, is logged as a warning and reduced to
                // the single SetupProcedure_DriverInjectionFailed code.
                _logger.Warn(e, "Driver injection failed");

                return new SetupResult(false, false, SetupCore.Interfaces.InternalErrorCode.SetupProcedure_DriverInjectionFailed);
            }
        }

        private async Task InjectDrivers(System.Collections.Generic.IEnumerable<string> driversPaths, IProgress<int> injectionProgress)
        {
            _logger.Info("Starting driver(s) injection to recovery partitions");

            await _driverInjector.InjectDriverToRecoveryPartitionsAsync(driversPaths, injectionProgress);
        }
    }
}
