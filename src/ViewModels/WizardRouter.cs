/*
 * Turns step requests into calls on two delegates from its creator: one shows a step, the other
 * ends setup with an exit code. Welcome and finish steps are built once on first use and reused,
 * while each progress and error step is new.
 */
using System;
using System.Threading.Tasks;
using SetupCore;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Config;
using SetupLanbero.Interfaces.SetupProcedures;
using SetupLanbero.Interfaces.ViewModels;

namespace SetupLanbero.ViewModels
{
    /// <summary>
    /// Moves the wizard between its steps: welcome, progress, then finish or error.
    /// </summary>
    public class WizardRouter : IWizardRouter
    {
        private readonly ISetupStepViewModelsFactory _stepsFactory;
        private readonly IErrorCodesHandler _errorCodesHandler;
        private readonly Action<IStepViewModel> _switchStep;
        private readonly Action<WindowsError> _close;
        private readonly Lazy<WelcomeViewModel> _welcomeViewModel;
        private readonly Lazy<FinishViewModel> _finishViewModel;

        public WizardRouter(ISetupStepViewModelsFactory stepsFactory, IConfig setupConfig, IErrorCodesHandler errorCodesHandler, Action<IStepViewModel> switchStep, Action<WindowsError> close)
        {
            _stepsFactory = stepsFactory;
            SetupConfig = setupConfig;
            _errorCodesHandler = errorCodesHandler;
            _switchStep = switchStep;
            _close = close;
            // Lazy, so the factory is called only on first access, with the router already fully
            // built to pass in.
            _welcomeViewModel = new Lazy<WelcomeViewModel>(() => _stepsFactory.CreateWelcomeViewModel(this));
            _finishViewModel = new Lazy<FinishViewModel>(() => _stepsFactory.CreateFinishViewModel(this));
        }

        public IStepViewModel WelcomeViewModel => _welcomeViewModel.Value;

        public IStepViewModel FinishViewModel => _finishViewModel.Value;

        public IConfig SetupConfig { get; }

        public void MoveToStep(IStepViewModel step) => _switchStep(step);

        public void MoveToErrorStep(SetupException exception) => MoveToStep(_stepsFactory.CreateErrorViewModel(this, exception));

        public void MoveToFinishStep(ISetupResult result)
        {
            // The result is applied before switching, so the finish view shows it on arrival. The
            // same finish instance is reused.
            _finishViewModel.Value.SetResult(result);
            MoveToStep(_finishViewModel.Value);
        }

        public Task StartInstallationAsync(bool installTelemetryClient)
        {
            // The progress step is shown before the run starts. The returned task ends once the
            // run has moved on to finish or error.
            var progress = _stepsFactory.CreateProgressViewModel(this);
            MoveToStep(progress);
            return progress.RunSetupAsync(installTelemetryClient);
        }

        public void Close(WindowsError exitCode) => _close(exitCode);
    }
}
