/*
 * Subscribes to the setup model's progress for one run and mirrors it into Progress. The router
 * calls RunSetupAsync after showing this step, and each path shown ends in a router move to finish
 * or error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SetupCore;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Logging;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.ViewModels;

namespace SetupLanbero.ViewModels
{
    /// <summary>
    /// Runs the installation the command line chose (the full one when it chose none), then the
    /// telemetry client's when consent was given, and moves to the finish step, or to the error
    /// step on a failed result or an exception.
    /// </summary>
    public class ProgressViewModel : StepViewModelBase
    {
        private readonly Lazy<ISetupModel> _setupModel;
        private readonly Lazy<IErrorCodesHandler> _errorCodesHandler;
        private readonly ILogger _logger;
        /// <summary>
        /// Null until the model first reports progress.
        /// </summary>
        private uint? _progress;

        public ProgressViewModel(IWizardRouter router, Lazy<ISetupModel> setupModel, Lazy<IErrorCodesHandler> errorCodesHandler, ILogger logger)
            : base(router)
        {
            _setupModel = setupModel;
            _errorCodesHandler = errorCodesHandler;
            _logger = logger;
        }

        public override string ViewName => "ProgressView";

        /// <summary>
        /// False, so the main window disables closing while the installation runs.
        /// </summary>
        public override bool CanClose => false;

        public override WindowsError CloseCode => WindowsError.INSTALL_FAILURE;

        public uint? Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        public async Task RunSetupAsync(bool installTelemetryClient)
        {
            var setupModel = _setupModel.Value;
            // The handler is removed in finally, so the model's event stops reaching this step
            // after the run, whatever the outcome.
            setupModel.ProgressChanged += OnProgressChanged;
            try
            {
                // Writes the default back into the shared config, so later readers see
                // FullInstallation rather than NotSet.
                if (Router.SetupConfig.SetupMode == SetupMode.NotSet)
                {
                    Router.SetupConfig.SetupMode = SetupMode.FullInstallation;
                }

                var result = await setupModel.RunSetup(Router.SetupConfig);
                // The telemetry client is skipped when the main run failed.
                if (result.IsSuccessful && installTelemetryClient)
                {
                    // The config keeps ClientAppInstallation after this run.
                    Router.SetupConfig.SetupMode = SetupMode.ClientAppInstallation;
                    var clientResult = await setupModel.RunSetup(Router.SetupConfig);
                    // A successful client run does not replace the result, so the finish step gets
                    // the main run's reboot flag and errors.
                    if (!clientResult.IsSuccessful)
                    {
                        result = clientResult;
                    }
                }

                if (result.IsSuccessful)
                {
                    Router.MoveToFinishStep(result);
                }
                else
                {
                    // Takes the first fatal code the handler returns; when it returns none,
                    // DefaultIfEmpty supplies Setup_InstallationFailed.
                    var code = _errorCodesHandler.Value.GetFatalErrors(result.Errors).DefaultIfEmpty(InternalErrorCode.Setup_InstallationFailed).First();
                    Router.MoveToErrorStep(new SetupException(code, "Installation failed."));
                }
            }
            catch (SetupException e)
            {
                _logger.Error(e);
                Router.MoveToErrorStep(e);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // Other exceptions become a setup exception with Setup_InstallationFailed, keeping
                // the original as inner exception.
                Router.MoveToErrorStep(new SetupException(InternalErrorCode.Setup_InstallationFailed, e.Message, e));
            }
            finally
            {
                setupModel.ProgressChanged -= OnProgressChanged;
            }
        }

        private void OnProgressChanged(object sender, int progress) => Progress = (uint)progress;
    }
}
