/*
 * Disposable registry that exposes, as read-only properties, the services the setup works with:
 * logging, payload extraction, driver installation and injection, hardware and INF checks, the
 * driver, app and client-app repositories, license loading, the restart and reboot-pending APIs,
 * the setup model and procedure factory, the wizard's view model and router, the platform
 * configuration, the setup data folder, the config and error-code handling.
 */
namespace SetupLanbero.DependencyInjection
{
	using System;

	using SetupCore.Interfaces;
	using SetupCore.Interfaces.DriverInjection;
	using SetupCore.Interfaces.Driver;
	using SetupCore.Interfaces.Hardware;
	using SetupCore.Interfaces.Inf;
	using SetupCore.Interfaces.Logging;
	using SetupCore.Interfaces.Platform;
	using SetupCore.Interfaces.SystemApi;
	using Interfaces;
	using Interfaces.Config;
	using Interfaces.EmbeddedResource;
	using Interfaces.Repositories;
	using Interfaces.SetupProcedures;
	using Interfaces.ViewModels;

	public interface ISetupDependeciesRepository : IDisposable
	{
		ILogger Logger { get; }
		IEmbeddedResourceExtractor EmbeddedResourceExtractor { get; }

		IDriverInstaller DriverInstaller { get; }
		IHardwareChecker HardwareChecker { get; }
		IDriverInjector DriverInjector { get; }

		IInfRepository InfRepository { get; }
		IDriverRepository DriverRepository { get; }
		IAppRepository AppRepository { get; }
		IClientAppRepository ClientAppRepository { get; }
		IInfChecker InfChecker { get; }

		ILicenseLoader LicenseLoader { get; }
		IGlobalAtomApi GlobalAtomApi { get; }

		ISetupModel SetupModel { get; }
		/// <summary>
		/// Builds the setup procedure that matches a given config.
		/// </summary>
		IFactory<ISetupProcedure, IConfig> SetupProceduresRepository { get; }
		ISystemRestartApi SystemRestartApi { get; }
		IRebootPendingApi RebootPendingApi { get; }
		IMainViewModel MainViewModel { get; }
		IPlatformConfiguration PlatformConfiguration { get; }
		ISecureDirectory SetupDataDirectory { get; }
		IConfig SetupConfig { get; }
		IWizardRouter Router { get; }
		IErrorCodesHandler ErrorCodesHandler { get; }
	}
}
