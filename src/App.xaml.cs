/*
 * Runs the installer once the command line has been accepted. App_Startup builds the dependency
 * repository, checks the OS major version, loads driver, app and INF data, and then either runs
 * setup silently and shuts down or opens the wizard window. Every failure path goes to
 * HandleException, which logs the error, reports it through Program in a message box or on the
 * console, maps it to a WindowsError and shuts down. The chosen code is kept in _errorCode, which
 * starts as INSTALL_FAILURE and becomes the process exit code in OnExit. The style dictionary is
 * swapped whenever accessibility preferences change.
 */
using SetupCore;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.Hardware;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.Platform;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Repositories;
using SetupLanbero.Interfaces.SetupProcedures;
using Microsoft.Win32;
using SetupLanbero.DependencyInjection;
using SetupLanbero.Main;
using SetupLanbero.Tools;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace SetupLanbero
{
	public partial class App : Application
	{
		#region Static fields and constants
		#region Private Constants and Fields
		private Config _config;
		private ContrastThemeProvider _contrastThemeProvider;
		/// <summary>
		/// Position in Application.Resources.MergedDictionaries that SetStyleDictionary overwrites;
		/// the merged dictionaries declared for the application must have an entry at this index,
		/// or the indexed assignment throws.
		/// </summary>
		private const int BRUSH_DICTIONARY_INDEX = 1;
		#endregion
		#endregion

		#region Properties
		private ILogger _logger { get; set; }
		private IFileSystem _fileSystem { get; set; }
		/// <summary>
		/// Exit code used when no path calls SetErrorCode; a failed silent run handled by
		/// HandleSetupResult, for example, keeps this INSTALL_FAILURE value.
		/// </summary>
		private WindowsError _errorCode { get; set; } = WindowsError.INSTALL_FAILURE;
		private ISetupDependeciesRepository _setupDependeciesRepository { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Both handlers are wired here, so dispatcher exceptions are caught before App_Startup
		/// runs; the static UserPreferenceChanged subscription is removed again in OnExit.
		/// </summary>
		public App(ILogger logger, IFileSystem filesystem, Config config, ContrastThemeProvider contrastThemeProvider)
		{
			this._logger = logger;
			this._config = config;
			this._fileSystem = filesystem;
			this._contrastThemeProvider = contrastThemeProvider;

			Current.DispatcherUnhandledException += OnUnhandledException;
			SystemEvents.UserPreferenceChanged += OnContrastModeChanged;
		}
		#endregion

		/// <summary>
		/// Reapplies the style dictionary only for accessibility changes such as toggling high
		/// contrast; all other preference categories are ignored.
		/// </summary>
		private void OnContrastModeChanged(object sender, UserPreferenceChangedEventArgs e)
		{
			if (e.Category == UserPreferenceCategory.Accessibility)
			{
				this.SetStyleDictionary();
			}
		}

		#region Public and internal methods
		/// <summary>
		/// This is an async void event handler, so every exception must be caught inside it;
		/// nothing awaits it that could observe a failure.
		/// </summary>
		public async void App_Startup(object sender, StartupEventArgs e)
		{
			try
			{
				// The callback lets dependencies end the app with their own exit reason: it
				// records the reason and shuts down, and OnExit then returns that reason as the
				// process exit code.
				this._setupDependeciesRepository = new SetupDependenciesRepository(this._logger, this._fileSystem, this._config, exitReason =>
				{
					this.SetErrorCode(exitReason);
					Current.Shutdown();
				});

				// Any major version other than 10 takes this path. Installer data is not loaded
				// here, and OpenWizard repeats the check so that it can show the error step.
				if (Environment.OSVersion.Version.Major != 10)
				{
					// Setup can install drivers on all versions of windows 10 and above, but cannot do that on versions below 10
					// inform user that he cannot use this software on older windows versions
					if (this._config.SilentMode)
					{
						this._logger.Error("Not supported version of Windows detected (Windows 10 required). Shutting down.");
						// The outer catch receives this exception, maps Setup_OsNotSupported to
						// INSTALL_PLATFORM_UNSUPPORTED and reports on the console, because silent
						// mode is on.
						throw new SetupException(InternalErrorCode.Setup_OsNotSupported, "This software requires Windows 10.");
					}

					await this.TryOpenWizard(this._setupDependeciesRepository);
				}
				else
				{
                    // This must run before PlatformConfiguration is queried below, because it
                    // loads the bundles and INF data and detects the platform configuration.
                    InitializeInstallerData(this._setupDependeciesRepository);

                    this._logger.Info($"Windows version supported by inf: {this._setupDependeciesRepository.PlatformConfiguration.InfOsVersion()}");
					this._logger.Info($"Current OS version: {Environment.OSVersion}");
					// This case is only logged; startup continues either way.
					if (!this._setupDependeciesRepository.PlatformConfiguration.IsOsSupported())
					{
						this._logger.Info($"Found older windows 10 version not supported by this driver. Driver will be installed in driver store only.");
					}

					// Hardware is enumerated only when the OS is supported and an actual setup
					// mode was chosen; NotSet and ExtractDrivers skip it.
					if (this._setupDependeciesRepository.PlatformConfiguration.IsOsSupported() && (this._config.SetupMode != SetupMode.NotSet && this._config.SetupMode != SetupMode.ExtractDrivers))
					{
						await this.LogPlatformInfo(this._setupDependeciesRepository.HardwareChecker);
					}

					if (this._config.SilentMode)
					{
						// A pending reboot ends a silent install at once with
						// SUCCESS_REBOOT_REQUIRED, except when drivers are only being extracted.
						if (this._setupDependeciesRepository.RebootPendingApi.IsRebootPending && this._config.SetupMode != SetupMode.ExtractDrivers)
						{
							this.SetErrorCode(WindowsError.SUCCESS_REBOOT_REQUIRED);

							this.Shutdown();
							return;
						}

						// Success with NeedReboot gives SUCCESS_REBOOT_REQUIRED and plain success
						// gives SUCCESS. On failure the first fatal error is printed, and
						// _errorCode remains INSTALL_FAILURE.
						var res = await this._setupDependeciesRepository.SetupModel.RunSetup(this._setupDependeciesRepository.SetupConfig);

						if (res.IsSuccessful)
						{
							if (res.NeedReboot)
							{
								this.SetErrorCode(WindowsError.SUCCESS_REBOOT_REQUIRED);
							}
							else
							{
								this.SetErrorCode(WindowsError.SUCCESS);
							}
						}
						else
						{
							this.HandleSetupResult(res);
						}

						// exit
						this.Shutdown();
					}
					else
					{
						await this.TryOpenWizard(this._setupDependeciesRepository);
					}
				}
			}
			catch (SetupException ex)
			{
				// Overload resolution picks the SetupException handler here, so the internal code
				// decides the exit code; a message box is shown only when not in silent mode.
				this.HandleException(ex, !this._config.SilentMode);
			}
			catch (Exception ex)
			{
				this.HandleException(ex, !this._config.SilentMode);
			}
		}

		private void SetStyleDictionary()
		{
			Current.Resources.MergedDictionaries[BRUSH_DICTIONARY_INDEX] = this._contrastThemeProvider.StyleDictionary;
		}

        /// <summary>
        /// The order matters: bundles are loaded from the setup data directory first, the INF
        /// repository is then built from the loaded drivers, and platform detection runs last.
        /// </summary>
        private void InitializeInstallerData(ISetupDependeciesRepository setupDependeciesRepository)
        {
            ISecureDirectory setupDataDirectory = setupDependeciesRepository.SetupDataDirectory;
            IDriverRepository driverRepository = setupDependeciesRepository.DriverRepository;
            IInfRepository infRepository = setupDependeciesRepository.InfRepository;
            IPlatformConfiguration platformConfiguration = setupDependeciesRepository.PlatformConfiguration;

            driverRepository.LoadBundles(setupDataDirectory);
            setupDependeciesRepository.AppRepository.LoadBundles(setupDataDirectory);
            setupDependeciesRepository.ClientAppRepository.LoadBundles(setupDataDirectory);
            infRepository.Load(driverRepository);
            platformConfiguration.DetectPlatformConfiguration();
        }

        /// <summary>
        /// Failures while opening the wizard always prompt with a message box, whatever the silent
        /// setting, because this path shows the GUI.
        /// </summary>
        private async Task TryOpenWizard(ISetupDependeciesRepository setupDependeciesRepository)
		{
			try
			{
				await this.OpenWizard(setupDependeciesRepository);
			}
			catch (SetupException ex)
			{
				this.HandleException(ex, true);
			}
			catch (Exception ex)
			{
				this.HandleException(ex, true);
			}
		}

		/// <summary>
		/// Loads the license before the window is shown, then picks the first step. That is the
		/// error step on a non-10 OS, the finish step when a reboot is pending, and otherwise the
		/// welcome step. The loading panel is closed in each branch.
		/// </summary>
		private async Task OpenWizard(ISetupDependeciesRepository setupDependeciesRepository)
		{
			this.SetStyleDictionary();

			var mainViewModel = setupDependeciesRepository.MainViewModel;
			var router = setupDependeciesRepository.Router;

			await setupDependeciesRepository.LicenseLoader.LoadLicenseAsync();

			var mainWindow = new MainView { DataContext = setupDependeciesRepository.MainViewModel, WindowStartupLocation = WindowStartupLocation.CenterScreen };
			mainWindow.Show();

			if (Environment.OSVersion.Version.Major != 10)
			{
				// Setup can install drivers on all versions of windows 10 and above, but cannot do that on versions below 10
				// inform user that he cannot use this software on older windows versions
				mainViewModel.IsLoadingPanelOpened = false;
				router.MoveToErrorStep(new SetupException(InternalErrorCode.Setup_OsNotSupported, "OS not supported"));
			}
			else if (setupDependeciesRepository.RebootPendingApi.IsRebootPending)
			{
				router.MoveToStep(router.FinishViewModel);
				mainViewModel.IsLoadingPanelOpened = false;
			}
			else
			{
				router.MoveToStep(router.WelcomeViewModel);
				mainViewModel.IsLoadingPanelOpened = false;
			}
		}

		public void SetErrorCode(WindowsError errorCode)
		{
			this._errorCode = errorCode;
		}

		/// <summary>
		/// The repository can be null if startup failed before it was built, hence the
		/// null-conditional dispose. _errorCode is then published as the exit code and the static
		/// preference handler is detached.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			this._setupDependeciesRepository?.Dispose();

			e.ApplicationExitCode = (int)this._errorCode;
			this._logger?.Info($"Exit with error code: {this._errorCode}({(int)this._errorCode})");
			SystemEvents.UserPreferenceChanged -= OnContrastModeChanged;
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Invalid-parameter codes map to INVALID_COMMAND_LINE, OS and platform codes map to
		/// INSTALL_PLATFORM_UNSUPPORTED, and every other code maps to INSTALL_FAILURE.
		/// </summary>
		private WindowsError MapInternalToWindowsErrorCode(InternalErrorCode code)
		{
			switch (code)
			{
				case InternalErrorCode.Setup_InvalidParameter_WrongOption:
				case InternalErrorCode.Setup_InvalidParameter_WrongArgument:
				case InternalErrorCode.Setup_InvalidParameter_MissingOption:
					return WindowsError.INVALID_COMMAND_LINE;
				case InternalErrorCode.Setup_OsNotSupported:
				case InternalErrorCode.Setup_PlatformNotSupported:
					return WindowsError.INSTALL_PLATFORM_UNSUPPORTED;
				default:
					return WindowsError.INSTALL_FAILURE;
			}
		}

		/// <summary>
		/// Logs the OS and CLR versions, the full device list, and then each device ID starting
		/// with PCI\VEN_8086 on its own line. The device query runs only when hardwareChecker
		/// passes the IsNotNull check.
		/// </summary>
		private async Task LogPlatformInfo(IHardwareChecker hardwareChecker)
		{
			this._logger.Info("OS: " + Environment.OSVersion);
			this._logger.Info($"CLR: {Environment.Version}");

			if (hardwareChecker.IsNotNull())
			{
				var devices = await hardwareChecker.GetDevicesAsync();
				this._logger.Info(string.Join(" | ", devices));

				// Devices whose DeviceId does not start with the PCI\VEN_8086 prefix are left out
				// of the second log line.
				var intel = devices.Select(d => d.DeviceId).Where(id => id.StartsWith("PCI\\VEN_8086"));
				this._logger.Info("Intel devices: " + Environment.NewLine + string.Join(Environment.NewLine, intel));
			}
		}

		/// <summary>
		/// Reports the exception's HResult and then always exits with INSTALL_FAILURE, whatever the
		/// exception was.
		/// </summary>
		private void HandleException(Exception ex, bool shouldPrompt = false)
		{
			this._logger?.Error(ex);

			if (shouldPrompt)
			{
				Program.HandleFatalExceptionWithPrompt(ex.HResult);
			}
			else
			{
				Program.HandleExceptionToConsole(ex.HResult);
			}

			this.SetErrorAndShutdown(WindowsError.INSTALL_FAILURE);
		}

		/// <summary>
		/// Reports the internal error code rather than the HResult and exits with the mapped
		/// WindowsError; Setup_PlatformNotSupported, for example, ends with
		/// INSTALL_PLATFORM_UNSUPPORTED.
		/// </summary>
		private void HandleException(SetupException ex, bool shouldPrompt = false)
		{
			this._logger?.Error(ex);
			var windowsErrorCode = this.MapInternalToWindowsErrorCode(ex.InternalErrorCode);

			if (shouldPrompt)
			{
				Program.HandleFatalExceptionWithPrompt((int)ex.InternalErrorCode);
			}
			else
			{
				Program.HandleExceptionToConsole((int)ex.InternalErrorCode);
			}

			this.SetErrorAndShutdown(windowsErrorCode);
		}

		private void SetErrorAndShutdown(WindowsError exitErrorCode)
		{
			this.SetErrorCode(exitErrorCode);
			this.Shutdown();
		}

		/// <summary>
		/// Setting Handled stops the dispatcher from treating the exception as unhandled, so
		/// shutdown goes through SetErrorAndShutdown and OnExit still sets the exit code.
		/// </summary>
		private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			this.HandleException(e.Exception, true);
			e.Handled = true;
		}

		/// <summary>
		/// Prints the first fatal error code to the console. If the handler reports none, First
		/// throws and code 0 is printed instead. This method leaves _errorCode unchanged.
		/// </summary>
		private void HandleSetupResult(ISetupResult result)
		{
			var fatalErrors = this._setupDependeciesRepository.ErrorCodesHandler.GetFatalErrors(result.Errors);
            try
            {
                Program.HandleExceptionToConsole((int)fatalErrors.First());
            }
            catch
            {
                Program.HandleExceptionToConsole(0);
            }
        }
		#endregion
	}
}
