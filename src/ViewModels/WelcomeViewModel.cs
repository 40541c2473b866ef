/*
 * Starts its checks in the constructor and exposes them as Initialization. Results arrive as
 * property changes: Note for an unsupported OS or a missing device, and TelemetryLicense once it
 * is loaded. The EULA checkbox enables Install, which hands the consent flag to the router.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Localization.Languages;
using SetupCore.Interfaces.Inf;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.Platform;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Repositories;
using SetupLanbero.Interfaces.ViewModels;

namespace SetupLanbero.ViewModels
{
    /// <summary>
    /// The licences, the versions and a note on what will be installed. Nothing installs before the
    /// EULA is accepted; the telemetry client installs only with its own consent.
    /// </summary>
    public class WelcomeViewModel : StepViewModelBase
    {
        private readonly Lazy<ILicenseLoader> _licenseLoader;
        private readonly Lazy<ITelemetryLicenseLoader> _telemetryLicenseLoader;
        private readonly Lazy<IPlatformConfiguration> _platformConfiguration;
        private readonly ILogger _logger;
        private readonly IInfRepository _infRepository;
        private readonly IInfChecker _infChecker;
        private bool _isEulaAccepted;
        private bool _isTelemetryConsentGiven;
        private string _note;

        public WelcomeViewModel(
            IWizardRouter router,
            Lazy<ILicenseLoader> licenseLoader,
            Lazy<ITelemetryLicenseLoader> telemetryLicenseLoader,
            Lazy<IPlatformConfiguration> platformConfiguration,
            ILogger logger,
            Version kitVersion,
            IAppRepository appRepository,
            IInfRepository infRepository,
            IInfChecker infChecker)
            : base(router)
        {
            _licenseLoader = licenseLoader;
            _telemetryLicenseLoader = telemetryLicenseLoader;
            _platformConfiguration = platformConfiguration;
            _logger = logger;
            _infRepository = infRepository;
            _infChecker = infChecker;
            // Version text is computed once, at creation.
            KitVersion = kitVersion.ToString();
            // Read once from the app repository at creation.
            AppVersion = appRepository.AppPackage.AppVersion;
            // The returned task is discarded; failures of the run are handled in the progress
            // step, which moves to the error step.
            InstallCommand = new RelayCommand(() => _ = InstallAsync(), () => IsEulaAccepted);
            // Runs as soon as the step is created, which the router does on first access to its
            // welcome step.
            Initialization = InitializeAsync();
        }

        public override string ViewName => "WelcomeView";

        public override WindowsError CloseCode => WindowsError.INSTALL_USEREXIT;

        /// <summary>
        /// Loading the telemetry licence and checking the platform and devices, begun on creation.
        /// </summary>
        public Task Initialization { get; }

        /// <summary>
        /// The loader is created on first read through the Lazy.
        /// </summary>
        public string License => _licenseLoader.Value.License;

        /// <summary>
        /// Bindings re-read this when initialization raises its change after loading.
        /// </summary>
        public string TelemetryLicense => _telemetryLicenseLoader.Value.License;

        public string KitVersion { get; }

        public string AppVersion { get; }

        /// <summary>
        /// Null when the repository has no NVMe document.
        /// </summary>
        public string DriverVersion => _infRepository.NvmeMpDocument?.DriverVersion;

        /// <summary>
        /// Set when the driver can only be added to the driver store.
        /// </summary>
        public string Note
        {
            get => _note;
            private set => SetProperty(ref _note, value);
        }

        public bool IsEulaAccepted
        {
            get => _isEulaAccepted;
            set
            {
                // CanExecuteChanged is raised after storing the value, so the install button
                // follows the checkbox.
                SetProperty(ref _isEulaAccepted, value);
                ((RelayCommand)InstallCommand).RaiseCanExecuteChanged();
            }
        }

        public bool IsTelemetryConsentGiven
        {
            get => _isTelemetryConsentGiven;
            set => SetProperty(ref _isTelemetryConsentGiven, value);
        }

        public ICommand InstallCommand { get; }

        public Task InstallAsync()
        {
            // Guards direct calls too, since the method is public and not only reached through the
            // command.
            if (!IsEulaAccepted)
            {
                return Task.CompletedTask;
            }

            _logger.Info($"EULA accepted. Telemetry consent: {IsTelemetryConsentGiven}");
            return Router.StartInstallationAsync(IsTelemetryConsentGiven);
        }

        private async Task InitializeAsync()
        {
            try
            {
                // At most one note is set, because the device is checked only on a supported OS.
                if (!_platformConfiguration.Value.IsOsSupported())
                {
                    Note = Resources.WELCOME_NOTE_OS_NOT_SUPPORTED;
                }
                else if (!await _infChecker.IsDevicePresentAsync(_infRepository.NvmeMpDocument))
                {
                    Note = Resources.WELCOME_NOTE_NO_DEVICE;
                }

                // The licence still loads after a note is set. An exception from either check
                // skips the load, and the licence change is never raised.
                await _telemetryLicenseLoader.Value.LoadLicenseAsync();
                OnPropertyChanged(nameof(TelemetryLicense));
            }
            catch (Exception e)
            {
                // Failures here are logged and not rethrown.
                _logger.Error(e, "Preparing the welcome step failed");
            }
        }
    }
}
