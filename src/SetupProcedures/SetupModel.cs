/*
 * Entry point that picks a setup procedure for the given config through a factory and runs it. It
 * re-raises the procedure's progress as the ProgressChanged event, with this model as sender. A
 * result that needs a reboot marks the reboot as pending through IRebootPendingApi.
 */
namespace SetupLanbero.SetupProcedures
{
    using System;
    using System.Threading.Tasks;
    using Interfaces;
    using Interfaces.Config;
    using Interfaces.SetupProcedures;
    using SetupCore.Interfaces;
    using SetupCore.Interfaces.Logging;
    using SetupCore.Interfaces.Platform;

    /// <summary>
    /// Setup model has capability to set up SSD manager with entered params.
    /// </summary>
    public class SetupModel : ISetupModel
    {
        /// <inheritdoc/>
        public event EventHandler<int> ProgressChanged;

        public SetupModel(
            ILogger logger,
            ISecureDirectory setupDataDirectory,
            IFactory<ISetupProcedure, IConfig> proceduresRepository,
            IRebootPendingApi rebootPendingApi,
            IPlatformConfiguration platformSupport)
        {
            _proceduresRepository = proceduresRepository;
            _logger = logger;
            _rebootPendingApi = rebootPendingApi;
            _platformSupport = platformSupport;
            _setupDataDirectory = setupDataDirectory;
        }

        private readonly IFactory<ISetupProcedure, IConfig> _proceduresRepository;
        private readonly ILogger _logger;
        private readonly IRebootPendingApi _rebootPendingApi;
        private readonly IPlatformConfiguration _platformSupport;
        private readonly ISecureDirectory _setupDataDirectory;

        ///<inheritdoc/>
        public async Task<ISetupResult> RunSetup(IConfig config)
        {
            _logger.Info($"Setup mode: {config.SetupMode}");
            var setupProcedure = _proceduresRepository.Create(config);

            // Progress<int> raises ProgressChanged through the synchronization context captured
            // here, so when this is created on the UI thread, handlers run on that thread.
            var progress = new Progress<int>();
            progress.ProgressChanged += OnProgressChanged;

            var result = await setupProcedure.RunSetup(progress);

            if (result.NeedReboot)
            {
                // The flag is only ever set to true, so a result without a reboot leaves any
                // earlier pending flag untouched.
                _rebootPendingApi.IsRebootPending = true;
            }

            progress.ProgressChanged -= OnProgressChanged;
            // This is called directly rather than through Progress, so the closing 100 is raised
            // synchronously after unsubscribing.
            this.OnProgressChanged(this, 100);

            return result;
        }

        private void OnProgressChanged(object sender, int e) => this.ProgressChanged?.Invoke(this, e);
    }
}
