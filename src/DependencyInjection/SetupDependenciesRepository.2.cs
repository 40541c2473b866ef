/*
 * Builds the setup program's object graph. The constructor only registers a Lazy factory per
 * service, and each service is created the first time its property or another factory reads its
 * Value, then reused for the repository's lifetime. Factories reach their dependencies through
 * these same lazy properties, so reading a top-level object such as Router pulls in the chain
 * beneath it in dependency order, with no ordering of calls needed. Logger and FileSystem come
 * from outside and are shared by every service that takes them; the setup data directory is
 * created on demand and is what Dispose releases.
 */
namespace SetupLanbero.DependencyInjection
{
	using System;

	using Core.Config;

	using Core.Cim;
	using SetupProcedures;
	using ViewModels;

	using Core.Driver;
	using Core.DriverInjection;
	using Core.Dism;
	using Core.Hardware;
	using Interfaces;
	using Interfaces.Core;
	using Interfaces.Core.Cim;
	using Interfaces.Core.Driver;
	using Interfaces.Core.DriverInjection;
	using Interfaces.Core.EmbeddedResource;
	using Interfaces.Core.Hardware;
	using Interfaces.Core.Inf;
	using Interfaces.Core.Platform;
	using Interfaces.Core.SystemApi;
	using Interfaces.Core.Uefi;
	using Interfaces.Dism;
	using Interfaces.Logging;
	using Interfaces.SetupProcedures;
	using Interfaces.ViewModels;
	using Tools;

	using Core = Core;
	using Core.Inf;
	using Core.Platform;
	using Core.SystemApi;

	public class SetupDependenciesRepository : ISetupDependeciesRepository
	{
		/// <summary>
		/// Nothing is built here, and closeAction is not called: it only reaches the main view
		/// model when that is first created, and config is read only when SetupConfig is first
		/// requested.
		/// </summary>
		public SetupDependenciesRepository(
			ILogger logger,
			IFileSystem fileSystem,
			Config config,
			Action<WindowsError> closeAction)
		{
			this.Logger = logger;
			this.FileSystem = fileSystem;

			// A Lazy<T> built from a factory defaults to thread-safe, run-once creation, so each
			// service is a single shared instance; if a factory throws, that exception is cached
			// and rethrown on every later Value read.
			this._embeddedResourceExtractor = new Lazy<IEmbeddedResourceExtractor>(() =>
				new Core.EmbeddedResources.EmbeddedResourceExtractor(this.Logger));

			this._cimHelper = new Lazy<ICimHelper>(() =>
				new CimHelper(this.Logger));

			this._nativeDriverInstaller = new Lazy<INativeDriverInstaller>(() =>
				new NewdevLibWrapper());

			// The hardware checker, driver injector and system restart API all read
			// _cimHelper.Value, so they share one CIM helper.
			this._hardwareChecker = new Lazy<IHardwareChecker>(() =>
				new HardwareChecker(this.Logger, this._cimHelper.Value));

			this._driverInstaller = new Lazy<IDriverInstaller>(() =>
				new DriverInstaller(this.Logger, this._nativeDriverInstaller.Value));

			this._dismApi = new Lazy<IDismApi>(() => new DismApi());
			// The injector gets factories rather than instances for secure directories and files,
			// so it can make one per path it handles, each using the shared file system.
			this._driverInjector = new Lazy<IDriverInjector>(() =>
				new DriverInjector(
					this.Logger,
					this.FileSystem,
					this._cimHelper.Value,
					d => new Core.SecureDirectory(this.FileSystem, d),
					f => new Core.SecureFile(this.FileSystem, f),
					this._dismApi.Value));

			// The parser receives a factory that turns an OS version string into an
			// InfTargetOsVersion, so it can build one per version it meets.
			this._infParser = new Lazy<IInfParser>(() =>
				new InfParser(
					this.FileSystem,
					osVerString => new InfTargetOsVersion(osVerString)));

			this._uefiManager = new Lazy<IUefiManager>(() => new Core.Uefi.UefiManager());

			this._licenseLoader = new Lazy<ILicenseLoader>(() =>
				new SetupLanbero.Tools.LicenseLoader(this.EmbeddedResourceExtractor));

			this._driverRepository = new Lazy<IDriverRepository>(() =>
				new DriverRepository(
					this.Logger,
					this.EmbeddedResourceExtractor,
					this.FileSystem));

			this._infChecker = new Lazy<IInfChecker>(() => new InfChecker(this.Logger, this.HardwareChecker));
			this._infRepository = new Lazy<IInfRepository>(() =>
				new InfRepository(
					name => new InfDocument(name),
					this._infParser.Value,
					this.FileSystem));

			// Going through the properties instead of the fields still keeps creation lazy,
			// because each property only returns the matching Value.
			this._platformConfiguration = new Lazy<IPlatformConfiguration>(() =>
				new PlatformConfiguration(
					this.InfRepository,
					this.InfChecker,
					this.HardwareChecker,
					this.DriverRepository));

			this._globalAtomApi = new Lazy<IGlobalAtomApi>(() => new GlobalAtomApi(this.Logger));

			this._systemRestartApi = new Lazy<ISystemRestartApi>(() => new SystemRestartApi(this._cimHelper.Value, this.Logger));
			this._rebootPendingApi = new Lazy<IRebootPendingApi>(() => new Core.RebootPendingApi(this.Logger, this.GlobalAtomApi));

			this._regApi = new Lazy<IRegistryApi>(() => new RegistryApi());
			this._serviceController = new Lazy<IServiceController>(() => new ServiceControllerWrapper());

			this._baseSetupProcedureMethods = new Lazy<IBaseSetupProcedureMethods>(() =>
				new BaseSetupProcedureMethods(
					this.Logger,
					this.FileSystem,
					this.InfChecker,
					this.DriverInstaller,
					this.DriverInjector,
					this._regApi.Value));

			// Both procedures are constructed together the first time the repository is needed,
			// whichever mode is configured; the repository afterwards only chooses between these
			// two instances.
			this._setupProceduresRepository = new Lazy<IFactory<ISetupProcedure, ISetupConfig>>(() =>
				new SetupProceduresRepository(
					new DriversSetupProcedure(this.Logger, this.InfRepository, this._baseSetupProcedureMethods.Value),
					new ExtractDriversSetupProcedure(this.Logger, this.InfRepository, this.DriverRepository, this.FileSystem)));

			// The mode and extract path are read from config when SetupConfig is first requested,
			// not when the constructor runs.
			this._setupConfig = new Lazy<ISetupConfig>(() =>
				new SetupProcedures.SetupConfig
				{
					ConfiguredMode = config.SetupMode,
					ExtractDriversRootPath = config.ExtractDriversRootPath
				});

			// Passing SetupDataDirectory through its property creates that directory object if
			// none exists yet.
			this._setupModel = new Lazy<ISetupModel>(() =>
				new SetupModel(
					this.Logger,
					this.SetupDataDirectory,
					this.SetupProceduresRepository,
					this.RebootPendingApi,
					this.PlatformConfiguration));

			this._errorCodesHandler = new Lazy<IErrorCodesHandler>(() =>
				new ErrorCodesHandler());

			// Unlike the other factories, this one gets the Lazy wrappers themselves, so the
			// model, license loader, restart API, platform configuration and error handler stay
			// uncreated until the steps factory reads their Value.
			this._stepsFactory = new Lazy<ISetupStepViewModelsFactory>(() =>
				new SetupStepViewModelsFactory(
					this._setupModel,
					this._licenseLoader,
					this._systemRestartApi,
					this._platformConfiguration,
					this.Logger,
					PackageVersions.KitVersion,
					this._errorCodesHandler));

			this._mainViewModel = new Lazy<IMainViewModel>(() => new ViewModels.MainViewModel(closeAction));
			// Building the router forces the main view model into existence, since SwitchStep and
			// InvokeApplicationClose are bound to that instance as delegates; the router and the
			// MainViewModel property therefore share one object.
			this._wizardRouter = new Lazy<IWizardRouter>(() =>
				new ViewModels.WizardRouter(
					this._stepsFactory.Value,
					this.SetupConfig,
					this._errorCodesHandler.Value,
					this.MainViewModel.SwitchStep,
					this.MainViewModel.InvokeApplicationClose));
		}

		public ILogger Logger
		{
			get;
		}

		/// <summary>
		/// Unlike the other services this uses a plain field checked with IsNull instead of Lazy:
		/// the first read creates a SecureDirectory on the file system and later reads return that
		/// same object.
		/// </summary>
		public ISecureDirectory SetupDataDirectory
		{
			get
			{
				if (this._setupDataDirectory.IsNull())
				{
					this._setupDataDirectory = new Core.SecureDirectory(this.FileSystem);
				}

				return this._setupDataDirectory;
			}
		}

		public IFileSystem FileSystem
		{
			get;
		}

		public IEmbeddedResourceExtractor EmbeddedResourceExtractor
		{
			get
			{
				return this._embeddedResourceExtractor.Value;
			}
		}

		public IDriverInstaller DriverInstaller
		{
			get
			{
				return this._driverInstaller.Value;
			}
		}

		public IHardwareChecker HardwareChecker
		{
			get
			{
				return this._hardwareChecker.Value;
			}
		}

		public IDriverInjector DriverInjector
		{
			get
			{
				return this._driverInjector.Value;
			}
		}

		public IInfRepository InfRepository
		{
			get
			{
				return this._infRepository.Value;
			}
		}

		public IDriverRepository DriverRepository
		{
			get
			{
				return this._driverRepository.Value;
			}
		}

		public IInfChecker InfChecker
		{
			get
			{
				return this._infChecker.Value;
			}
		}

		public ILicenseLoader LicenseLoader
		{
			get
			{
				return this._licenseLoader.Value;
			}
		}

		public IGlobalAtomApi GlobalAtomApi
		{
			get
			{
				return this._globalAtomApi.Value;
			}
		}

		public IFactory<ISetupProcedure, ISetupConfig> SetupProceduresRepository
		{
			get
			{
				return this._setupProceduresRepository.Value;
			}
		}

		public ISetupModel SetupModel
		{
			get
			{
				return this._setupModel.Value;
			}
		}

		public ISetupConfig SetupConfig
		{
			get
			{
				return this._setupConfig.Value;
			}
		}

		public ISystemRestartApi SystemRestartApi
		{
			get
			{
				return this._systemRestartApi.Value;
			}
		}

		public IRebootPendingApi RebootPendingApi
		{
			get
			{
				return this._rebootPendingApi.Value;
			}
		}

		public IMainViewModel MainViewModel
		{
			get
			{
				return this._mainViewModel.Value;
			}
		}

		public IPlatformConfiguration PlatformConfiguration
		{
			get
			{
				return this._platformConfiguration.Value;
			}
		}

		/// <summary>
		/// Reading Router builds the wizard chain: steps factory, setup config, error codes handler
		/// and main view model.
		/// </summary>
		public IWizardRouter Router
		{
			get
			{
				return this._wizardRouter.Value;
			}
		}

		public IErrorCodesHandler ErrorCodesHandler
		{
			get
			{
				return this._errorCodesHandler.Value;
			}
		}

		public IServiceController ServiceController
		{
			get
			{
				return this._serviceController.Value;
			}
		}

		/// <summary>
		/// Only the setup data directory is released; none of the Lazy-built services is disposed
		/// by this method.
		/// </summary>
		public void Dispose()
		{
			if (this.SetupDataDirectory.IsNotNull())
			{
				this.SetupDataDirectory.Dispose();
			}
		}

		/// <summary>
		/// Backing field for SetupDataDirectory, filled on first read rather than through Lazy.
		/// </summary>
		private ISecureDirectory _setupDataDirectory;
		/// <summary>
		/// Each Lazy field holds a factory registered in the constructor; its object exists only
		/// after the first Value read.
		/// </summary>
		private Lazy<IEmbeddedResourceExtractor> _embeddedResourceExtractor;
		private Lazy<ICimHelper> _cimHelper;
		private Lazy<IHardwareChecker> _hardwareChecker;
		private Lazy<IDriverInstaller> _driverInstaller;
		private Lazy<IDriverInjector> _driverInjector;
		private Lazy<ISystemRestartApi> _systemRestartApi;
		private Lazy<IInfChecker> _infChecker;
		private Lazy<IInfRepository> _infRepository;
		private Lazy<IInfParser> _infParser;
		private Lazy<IUefiManager> _uefiManager;
		private Lazy<ILicenseLoader> _licenseLoader;
		private Lazy<IDriverRepository> _driverRepository;
		private Lazy<IPlatformConfiguration> _platformConfiguration;
		private Lazy<IGlobalAtomApi> _globalAtomApi;
		private Lazy<ISetupModel> _setupModel;
		private Lazy<IFactory<ISetupProcedure, ISetupConfig>> _setupProceduresRepository;
		private Lazy<ISetupStepViewModelsFactory> _stepsFactory;

		private Lazy<IRebootPendingApi> _rebootPendingApi;
		private Lazy<IMainViewModel> _mainViewModel;
		private Lazy<INativeDriverInstaller> _nativeDriverInstaller;
		private Lazy<ISetupConfig> _setupConfig;
		private Lazy<IWizardRouter> _wizardRouter;

		private Lazy<IBaseSetupProcedureMethods> _baseSetupProcedureMethods;
		private Lazy<IRegistryApi> _regApi;
		private Lazy<IErrorCodesHandler> _errorCodesHandler;
		private Lazy<IServiceController> _serviceController;
		private Lazy<IDismApi> _dismApi;
	}
}
