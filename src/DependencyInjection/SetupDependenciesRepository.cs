/*
 * Builds the setup application's object graph on demand. The constructor only registers a factory
 * for each service, and a service is created the first time its property or another service's
 * factory reads it, then reused. Services are wired to one another through these properties, so
 * resolving one high-level object such as the wizard router pulls in the steps factory, view
 * models and the INF, hardware and installer helpers beneath it. Only the copied config and the
 * injected logger and file system exist before first use. The setup data directory is created on
 * first read and disposed together with this object.
 */
using System;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Cim;
using SetupCore.Interfaces.Driver;
using SetupCore.Interfaces.Dism;
using SetupCore.Interfaces.DriverInjection;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.Hardware;
using SetupCore.Interfaces.Inf;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.Platform;
using SetupCore.Interfaces.Uefi;
using SetupCore.Interfaces.App;
using SetupCore.Interfaces.SystemApi;
using SetupCore.SystemApi;
using SetupCore.Cim;
using SetupCore.Hardware;
using SetupCore.Driver;
using SetupCore.App;
using SetupCore.Dism;
using SetupCore.DriverInjection;
using SetupCore.Inf;
using SetupCore.Uefi;
using SetupCore.Platform;
using SetupLanbero.EmbeddedResources;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Config;
using SetupLanbero.Interfaces.EmbeddedResource;
using SetupLanbero.Interfaces.Repositories;
using SetupLanbero.Interfaces.SetupProcedures;
using SetupLanbero.Interfaces.ViewModels;
using SetupLanbero.Repositories;
using SetupLanbero.SetupProcedures;
using Interfaces = SetupLanbero.Interfaces;
using ViewModels = SetupLanbero.ViewModels;
using SetupCore;
using SetupLanbero.Tools;

namespace SetupLanbero.DependencyInjection
{
    /// <summary>
    /// Owns the setup data directory object it creates, which Dispose releases; none of the other
    /// services it builds are disposed here.
    /// </summary>
    public class SetupDependenciesRepository : ISetupDependeciesRepository, IDisposable
    {
        /// <summary>
        /// Neither readonly nor wrapped in Lazy: the SetupDataDirectory getter fills it on first
        /// read.
        /// </summary>
        private SetupCore.Interfaces.ISecureDirectory _setupDataDirectory;
        /// <summary>
        /// Each Lazy is built with the plain factory constructor, so its factory runs at most once,
        /// under a lock, on the first Value read; if the factory throws, that exception is cached
        /// and rethrown on every later read.
        /// </summary>
        private readonly Lazy<IEmbeddedResourceExtractor> _embeddedResourceExtractor;
        private readonly Lazy<ICimHelper> _cimHelper;
        private readonly Lazy<IHardwareChecker> _hardwareChecker;
        private readonly Lazy<IDriverInstaller> _driverInstaller;
        private readonly Lazy<IAppInstaller> _appInstaller;
        private readonly Lazy<IRedistInstaller> _redistInstaller;
        private readonly Lazy<IDriverInjector> _driverInjector;
        private readonly Lazy<ISystemRestartApi> _systemRestartApi;
        private readonly Lazy<IInfChecker> _infChecker;
        private readonly Lazy<Interfaces.Repositories.IInfRepository> _infRepository;
        private readonly Lazy<IInfParser> _infParser;
        private readonly Lazy<IUefiManager> _uefiManager;
        private readonly Lazy<ILicenseLoader> _licenseLoader;
        private readonly Lazy<ITelemetryLicenseLoader> _telemetryLicenseLoader;
        private readonly Lazy<IAppRepository> _appRepository;
        private readonly Lazy<IClientAppRepository> _clientAppRepository;
        private readonly Lazy<IDriverRepository> _driverRepository;
        private readonly Lazy<IPlatformConfiguration> _platformConfiguration;
        private readonly Lazy<IGlobalAtomApi> _globalAtomApi;
        private readonly Lazy<Interfaces.ISetupModel> _setupModel;
        /// <summary>
        /// The only service held directly rather than through Lazy, because the constructor builds
        /// it at once.
        /// </summary>
        private readonly Interfaces.Config.IConfig _setupConfig;
        private readonly Lazy<Interfaces.IFactory<ISetupProcedure, IConfig>> _setupProceduresRepository;
        private readonly Lazy<ISetupStepViewModelsFactory> _stepsFactory;
        private readonly Lazy<IRebootPendingApi> _rebootPendingApi;
        private readonly Lazy<IMainViewModel> _mainViewModel;
        private readonly Lazy<INativeDriverInstaller> _nativeDriverInstaller;
        private readonly Lazy<IWizardRouter> _wizardRouter;
        private readonly Lazy<IBaseSetupProcedureMethods> _baseSetupProcedureMethods;
        private readonly Lazy<IRegistryApi> _regApi;
        private readonly Lazy<IErrorCodesHandler> _errorCodesHandler;
        private readonly Lazy<IServiceController> _serviceController;
        private readonly Lazy<IDismApi> _dismApi;

        /// <summary>
        /// Creates no service objects apart from the config copy; every other field only gets a
        /// factory that reads its dependencies through the properties or sibling Lazy fields when
        /// first used. Nothing reads a Value during construction, so these assignments may appear
        /// in any order. closeAction is kept only by the MainViewModel factory.
        /// </summary>
        public SetupDependenciesRepository(ILogger logger, IFileSystem fileSystem, Config config, Action<WindowsError> closeAction)
        {
            Logger = logger;
            FileSystem = fileSystem;

            _embeddedResourceExtractor = new Lazy<IEmbeddedResourceExtractor>(() =>
                new EmbeddedResourceExtractor(Logger, null));
            // A single CimHelper is shared by HardwareChecker, DriverInjector and
            // SystemRestartApi, since each of them reads _cimHelper.Value.
            _cimHelper = new Lazy<ICimHelper>(() => new CimHelper(Logger));
            _nativeDriverInstaller = new Lazy<INativeDriverInstaller>(() => new NewdevLibWrapper());
            _hardwareChecker = new Lazy<IHardwareChecker>(() =>
                new HardwareChecker(Logger, _cimHelper.Value));
            _driverInstaller =
                new Lazy<IDriverInstaller>(() => new DriverInstaller(Logger, _nativeDriverInstaller.Value));
            _appInstaller = new Lazy<IAppInstaller>(() => new AppInstaller(Logger));
            _redistInstaller = new Lazy<IRedistInstaller>(() => new RedistInstaller(Logger));
            _dismApi = new Lazy<IDismApi>(() => new DismApi());
            // DriverInjector gets factories rather than objects, so it can open a SecureDirectory
            // or SecureFile for each path it is given, all over the same FileSystem.
            _driverInjector = new Lazy<IDriverInjector>(() => new DriverInjector(Logger,
                FileSystem, _cimHelper.Value,
                d => new SecureDirectory(FileSystem, d),
                f => new SecureFile(FileSystem, f),
                _dismApi.Value));
            // The parser gets a factory that turns an OS version string into an
            // InfTargetOsVersion.
            _infParser = new Lazy<IInfParser>(() =>
                new InfParser(FileSystem,
                    osVerString => new InfTargetOsVersion(osVerString)));
            _uefiManager = new Lazy<IUefiManager>(() => new UefiManager());
            _licenseLoader = new Lazy<ILicenseLoader>(() => new LicenseLoader(EmbeddedResourceExtractor));
            _telemetryLicenseLoader = new Lazy<ITelemetryLicenseLoader>(() => new TelemetryLicenseLoader(EmbeddedResourceExtractor));
            _driverRepository = new Lazy<IDriverRepository>(() => new SetupCore.Driver.DriverRepository(Logger, EmbeddedResourceExtractor, FileSystem));
            _appRepository = new Lazy<IAppRepository>(() => new AppRepository(Logger, EmbeddedResourceExtractor, FileSystem));
            _clientAppRepository = new Lazy<IClientAppRepository>(() => new ClientAppRepository(Logger, EmbeddedResourceExtractor, FileSystem));
            // Resolving InfChecker also builds HardwareChecker and CimHelper.
            // PlatformConfiguration in turn builds the INF repository, whose INF it reads.
            _infChecker = new Lazy<IInfChecker>(() => new InfChecker(Logger, HardwareChecker));
            _infRepository = new Lazy<Interfaces.Repositories.IInfRepository>(() => new Repositories.InfRepository(_infParser.Value, FileSystem));
            _platformConfiguration = new Lazy<IPlatformConfiguration>(() => new PlatformConfiguration(InfRepository));
            _globalAtomApi = new Lazy<IGlobalAtomApi>(() => new GlobalAtomApi(Logger));
            _systemRestartApi =
                new Lazy<ISystemRestartApi>(() => new SystemRestartApi(_cimHelper.Value, Logger));
            _rebootPendingApi =
                new Lazy<IRebootPendingApi>(() => new RebootPendingApi(Logger, GlobalAtomApi));
            _regApi = new Lazy<IRegistryApi>(() => new RegistryApi());
            _serviceController = new Lazy<IServiceController>(() => new ServiceControllerWrapper());
            // Shared by the app, redist and driver procedures. Building it resolves InfChecker,
            // and through it HardwareChecker and CimHelper. It also resolves both installers,
            // DriverInstaller with NewdevLibWrapper, DriverInjector with DismApi, and RegistryApi.
            _baseSetupProcedureMethods = new Lazy<IBaseSetupProcedureMethods>(() => new BaseSetupProcedureMethods(
                                                                                   Logger,
                                                                                   FileSystem,
                                                                                   InfChecker,
                                                                                   DriverInstaller,
                                                                                   DriverInjector,
                                                                                   AppInstaller,
                                                                                   RedistInstaller,
                                                                                   _regApi.Value));
            // Copies only SetupMode and ExtractDriversRootPath into a new Config, so later changes
            // to the caller's object are not seen and any other members keep their defaults.
            this._setupConfig = new Config
            {
                SetupMode = config.SetupMode,
                ExtractDriversRootPath = config.ExtractDriversRootPath
            };

            // These three procedures are local Lazy values captured by the factory below, so the
            // same app, redist and driver instances appear in both the app-only and the full
            // combination.
            Lazy<ISetupProcedure> appSetupProcedure = 
                new Lazy<ISetupProcedure>(() => new AppSetupProcedure(AppRepository, _baseSetupProcedureMethods.Value));
            Lazy<ISetupProcedure> redistSetupProcedure =
                new Lazy<ISetupProcedure>(() => new RedistributablesSetupProcedure(AppRepository, _baseSetupProcedureMethods.Value));
            Lazy<ISetupProcedure> driverSetupProcedure = 
                new Lazy<ISetupProcedure>(() => new DriversSetupProcedure(InfRepository, _baseSetupProcedureMethods.Value));
            this._setupProceduresRepository = new Lazy<Interfaces.IFactory<ISetupProcedure, IConfig>>(() =>
            {
                // App installation is a composite of the app procedure and then the
                // redistributables procedure, listed in that order.
                ISetupProcedure appSetup = new FullSetupProcedure(new[]
                {
                    appSetupProcedure.Value,
                    redistSetupProcedure.Value
                });
                ISetupProcedure clientAppSetup = new ClientAppSetupProcedure(ClientAppRepository,
                                                                             Logger,
                                                                             FileSystem,
                                                                             d => new SecureDirectory(FileSystem, d));
                // Argument order must match the SetupProceduresRepository constructor: drivers,
                // client app, app, full, extract. The first four share one type, so swapping two
                // of them would route a setup mode to the wrong procedure without a compile error.
                return new SetupProceduresRepository(
                    driverSetupProcedure.Value,
                    clientAppSetup,
                    appSetup,
                    new FullSetupProcedure(new[]
                    {
                        appSetupProcedure.Value,
                        redistSetupProcedure.Value,
                        driverSetupProcedure.Value
                    }),
                    new ExtractDriversSetupProcedure(Logger, InfRepository, DriverRepository, AppRepository, FileSystem));
            });

            // Building the setup model reads SetupDataDirectory, which creates the SecureDirectory
            // if none exists yet. It also resolves the whole procedures repository along with the
            // reboot-pending and platform services.
            this._setupModel = new Lazy<ISetupModel>(() => new SetupProcedures.SetupModel(
                Logger,
                SetupDataDirectory,
                SetupProceduresRepository,
                RebootPendingApi,
                PlatformConfiguration));
            _errorCodesHandler = new Lazy<IErrorCodesHandler>(() => new ErrorCodesHandler());
            // Several Lazy wrappers are passed in as they are, so the setup model, license
            // loaders, restart API, platform configuration and error handler stay unbuilt until
            // the steps factory reads them. AppRepository, InfRepository, InfChecker and
            // HardwareChecker are read through properties and so are built as soon as this factory
            // runs.
            this._stepsFactory = new Lazy<ISetupStepViewModelsFactory>(() => new ViewModels.SetupStepViewModelsFactory(
                _setupModel,
                _licenseLoader,
                _telemetryLicenseLoader,
                _systemRestartApi,
                _platformConfiguration,
                Logger,
                PackageVersions.KitVersion,
                AppRepository,
                InfRepository,
                InfChecker,
                HardwareChecker,
                _errorCodesHandler));
            this._mainViewModel = new Lazy<IMainViewModel>(() => new ViewModels.MainViewModel(closeAction));
            // Reading MainViewModel here binds SwitchStep and InvokeApplicationClose to the one
            // cached main view model, so building the router also builds that view model.
            this._wizardRouter = new Lazy<IWizardRouter>(() => new ViewModels.WizardRouter(
                _stepsFactory.Value,
                SetupConfig,
                _errorCodesHandler.Value,
                MainViewModel.SwitchStep,
                MainViewModel.InvokeApplicationClose));
        }

        public ILogger Logger { get; }

        /// <summary>
        /// Created on first read when IsNull reports the field unset, then cached; unlike the Lazy
        /// fields, this check takes no lock.
        /// </summary>
        public ISecureDirectory SetupDataDirectory
        {
            get
            {
                if (_setupDataDirectory.IsNull())
                {
                    _setupDataDirectory = new SecureDirectory(FileSystem);
                }
                return _setupDataDirectory;
            }
        }

        public IFileSystem FileSystem { get; }

        public IEmbeddedResourceExtractor EmbeddedResourceExtractor => _embeddedResourceExtractor.Value;

        public IDriverInstaller DriverInstaller => _driverInstaller.Value;

        public IAppInstaller AppInstaller => _appInstaller.Value;

        public IRedistInstaller RedistInstaller => _redistInstaller.Value;

        public IHardwareChecker HardwareChecker => _hardwareChecker.Value;

        public IDriverInjector DriverInjector => _driverInjector.Value;

        public Interfaces.Repositories.IInfRepository InfRepository => _infRepository.Value;

        public Interfaces.Repositories.IDriverRepository DriverRepository => _driverRepository.Value;

        public Interfaces.Repositories.IAppRepository AppRepository => _appRepository.Value;

        public IClientAppRepository ClientAppRepository => _clientAppRepository.Value;

        public IInfChecker InfChecker => _infChecker.Value;

        public ILicenseLoader LicenseLoader => _licenseLoader.Value;

        public ITelemetryLicenseLoader TelemetryLicenseLoader => _telemetryLicenseLoader.Value;

        public IGlobalAtomApi GlobalAtomApi => _globalAtomApi.Value;

        public Interfaces.IFactory<ISetupProcedure, IConfig> SetupProceduresRepository => _setupProceduresRepository.Value;

        public Interfaces.ISetupModel SetupModel => _setupModel.Value;

        /// <summary>
        /// Returns the constructor's copy, not the Config object that was passed in.
        /// </summary>
        public Interfaces.Config.IConfig SetupConfig => _setupConfig;

        public ISystemRestartApi SystemRestartApi => _systemRestartApi.Value;

        public IRebootPendingApi RebootPendingApi => _rebootPendingApi.Value;
        public IMainViewModel MainViewModel => _mainViewModel.Value;
        public IPlatformConfiguration PlatformConfiguration => _platformConfiguration.Value;
        /// <summary>
        /// Resolving the router builds the steps factory, error handler and main view model, plus
        /// every service the steps factory reads directly.
        /// </summary>
        public IWizardRouter Router => _wizardRouter.Value;

        public IErrorCodesHandler ErrorCodesHandler => _errorCodesHandler.Value;

        public IServiceController ServiceController => _serviceController.Value;

        /// <summary>
        /// Reading SetupDataDirectory here creates a directory object if none was made yet, then
        /// disposes it. Only SetupException is caught and logged; any other exception reaches the
        /// caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                SetupDataDirectory?.Dispose();
            }
            catch (SetupException ex)
            {
                Logger?.Error(ex);
            }
        }
    }
}
