using System.Threading.Tasks;
using SetupCore;
using SetupLanbero.Interfaces.Config;
using SetupLanbero.Interfaces.SetupProcedures;
using SetupLanbero.ViewModels;

namespace SetupLanbero.Interfaces.ViewModels
{
    /// <summary>
    /// One step of the wizard. ViewName is the key of the data template that shows it.
    /// </summary>
    public interface IStepViewModel
    {
        string ViewName { get; }

        /// <summary>
        /// Whether the window may be closed on this step.
        /// </summary>
        bool CanClose { get; }

        /// <summary>
        /// The exit code when the setup is closed on this step.
        /// </summary>
        WindowsError CloseCode { get; }
    }

    public interface IMainViewModel
    {
        IStepViewModel CurrentStep { get; }

        bool IsLoadingPanelOpened { get; set; }

        void SwitchStep(IStepViewModel step);

        void InvokeApplicationClose(WindowsError exitCode);
    }

    public interface IWizardRouter
    {
        IStepViewModel WelcomeViewModel { get; }

        IStepViewModel FinishViewModel { get; }

        /// <summary>
        /// The config the wizard installs with.
        /// </summary>
        IConfig SetupConfig { get; }

        void MoveToStep(IStepViewModel step);

        void MoveToErrorStep(SetupException exception);

        void MoveToFinishStep(ISetupResult result);

        /// <summary>
        /// Shows the progress step and runs the installation, then the telemetry client's when
        /// consent was given.
        /// </summary>
        Task StartInstallationAsync(bool installTelemetryClient);

        void Close(WindowsError exitCode);
    }

    public interface ISetupStepViewModelsFactory
    {
        WelcomeViewModel CreateWelcomeViewModel(IWizardRouter router);

        ProgressViewModel CreateProgressViewModel(IWizardRouter router);

        FinishViewModel CreateFinishViewModel(IWizardRouter router);

        ErrorViewModel CreateErrorViewModel(IWizardRouter router, SetupException exception);
    }
}
