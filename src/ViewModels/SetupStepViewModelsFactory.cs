/*
 * Builds the wizard's step view models from services it receives once, each step bound to the
 * router passed in. Most services are handed on as Lazy, so a service is created only when a step
 * first reads its Value.
 */
using System;
using SetupCore;
using SetupCore.Interfaces.Hardware;
using SetupCore.Interfaces.Inf;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.Platform;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Repositories;
using SetupLanbero.Interfaces.ViewModels;

namespace SetupLanbero.ViewModels
{
    public class SetupStepViewModelsFactory : ISetupStepViewModelsFactory
    {
        private readonly Lazy<ISetupModel> _setupModel;
        private readonly Lazy<ILicenseLoader> _licenseLoader;
        private readonly Lazy<ITelemetryLicenseLoader> _telemetryLicenseLoader;
        private readonly Lazy<ISystemRestartApi> _systemRestartApi;
        private readonly Lazy<IPlatformConfiguration> _platformConfiguration;
        private readonly ILogger _logger;
        /// <summary>
        /// Version of the kit; the welcome step shows it as text.
        /// </summary>
        private readonly Version _kitVersion;
        private readonly IAppRepository _appRepository;
        private readonly IInfRepository _infRepository;
        private readonly IInfChecker _infChecker;
        private readonly Lazy<IErrorCodesHandler> _errorCodesHandler;

        /// <summary>
        /// The hardware checker is reached through the INF checker, which finds the devices the INF
        /// matches with it.
        /// </summary>
        public SetupStepViewModelsFactory(
            Lazy<ISetupModel> setupModel,
            Lazy<ILicenseLoader> licenseLoader,
            Lazy<ITelemetryLicenseLoader> telemetryLicenseLoader,
            Lazy<ISystemRestartApi> systemRestartApi,
            Lazy<IPlatformConfiguration> platformConfiguration,
            ILogger logger,
            Version kitVersion,
            IAppRepository appRepository,
            IInfRepository infRepository,
            IInfChecker infChecker,
            IHardwareChecker hardwareChecker,
            Lazy<IErrorCodesHandler> errorCodesHandler)
        {
            _setupModel = setupModel;
            _licenseLoader = licenseLoader;
            _telemetryLicenseLoader = telemetryLicenseLoader;
            _systemRestartApi = systemRestartApi;
            _platformConfiguration = platformConfiguration;
            _logger = logger;
            _kitVersion = kitVersion;
            _appRepository = appRepository;
            _infRepository = infRepository;
            _infChecker = infChecker;
            _errorCodesHandler = errorCodesHandler;
        }

        /// <summary>
        /// A new instance per call. The router keeps the one it asks for and reuses it.
        /// </summary>
        public WelcomeViewModel CreateWelcomeViewModel(IWizardRouter router) =>
            new WelcomeViewModel(router, _licenseLoader, _telemetryLicenseLoader, _platformConfiguration, _logger, _kitVersion, _appRepository, _infRepository, _infChecker);

        /// <summary>
        /// New per call, so each installation run gets a fresh progress step with no progress value
        /// yet.
        /// </summary>
        public ProgressViewModel CreateProgressViewModel(IWizardRouter router) => new ProgressViewModel(router, _setupModel, _errorCodesHandler, _logger);

        public FinishViewModel CreateFinishViewModel(IWizardRouter router) => new FinishViewModel(router, _systemRestartApi, _errorCodesHandler);

        /// <summary>
        /// Resolves the error handler here, unlike the other steps, which receive the Lazy. The
        /// error step's constructor needs the handler at once to build its message.
        /// </summary>
        public ErrorViewModel CreateErrorViewModel(IWizardRouter router, SetupException exception) => new ErrorViewModel(router, _errorCodesHandler.Value, exception);
    }
}
