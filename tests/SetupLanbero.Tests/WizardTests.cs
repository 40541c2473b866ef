using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Localization.Languages;
using SetupCore;
using SetupLanbero.Interfaces;
using SetupLanbero.ViewModels;
using Xunit;

namespace SetupLanbero.Tests
{
    /// <summary>
    /// The wizard's flow through the router and steps SetupDependenciesRepository builds, opened
    /// as App opens it.
    /// </summary>
    public class WizardTests
    {
        private static WelcomeViewModel OpenWizard(TestSetup setup)
        {
            // The router makes the welcome step current and the loading panel is cleared; the cast
            // then fails the test if the current step is not the welcome step.
            var router = setup.Repository.Router;
            router.MoveToStep(router.WelcomeViewModel);
            setup.Repository.MainViewModel.IsLoadingPanelOpened = false;
            return (WelcomeViewModel)setup.Repository.MainViewModel.CurrentStep;
        }

        [Fact]
        public async Task WelcomeWithoutEulaInstallsNothing()
        {
            using (var setup = new TestSetup())
            {
                var welcome = OpenWizard(setup);
                // Waits for the welcome step's own loading before checking what it shows.
                await welcome.Initialization;

                // Without EULA acceptance the command is disabled, and calling InstallAsync
                // directly is expected to change nothing: the step stays current and no package is
                // added.
                Assert.False(welcome.InstallCommand.CanExecute(null));
                await welcome.InstallAsync();

                Assert.Same(welcome, setup.Repository.MainViewModel.CurrentStep);
                Assert.Empty(WindowsHost.Packages);
                Assert.Equal(Resources.WELCOME_NOTE_OS_NOT_SUPPORTED, welcome.Note);
                // The version shown comes from the parsed INF, the same 1.0.0.1030 the parsing
                // test asserts.
                Assert.Equal("1.0.0.1030", welcome.DriverVersion);
            }
        }

        [Fact]
        public async Task AcceptedInstallReachesFinishAndRestartsThroughTheRestartApi()
        {
            using (var setup = new TestSetup())
            {
                // The device already has another driver bound, so the install needs a restart and
                // Finish is expected to offer one.
                TestSetup.AddLanberoDevice();
                var welcome = OpenWizard(setup);
                welcome.IsEulaAccepted = true;

                Assert.True(welcome.InstallCommand.CanExecute(null));
                await welcome.InstallAsync();

                var finish = Assert.IsType<FinishViewModel>(setup.Repository.MainViewModel.CurrentStep);
                Assert.True(finish.NeedReboot);
                Assert.Empty(finish.Warnings);
                // The wizard sets the mode on the repository's setup config and leaves the Config
                // the setup began with at NotSet.
                Assert.Equal(SetupMode.FullInstallation, setup.Repository.SetupConfig.SetupMode);
                Assert.Equal(SetupMode.NotSet, setup.Config.SetupMode);

                finish.RestartNowCommand.Execute(null);

                Assert.True(WindowsHost.RestartRequested);
                Assert.Equal(WindowsError.SUCCESS_REBOOT_REQUIRED, setup.ExitCode);
            }
        }

        [Fact]
        public async Task WizardStartedWithOnlyDriverInstallsNoApp()
        {
            using (var setup = new TestSetup(SetupMode.InstallDrivers))
            {
                // Started in InstallDrivers mode, the wizard keeps that mode, so only the driver
                // is staged.
                var welcome = OpenWizard(setup);
                welcome.IsEulaAccepted = true;

                await welcome.InstallAsync();

                Assert.IsType<FinishViewModel>(setup.Repository.MainViewModel.CurrentStep);
                Assert.Contains("solidnvm.inf", WindowsHost.DriverStore);
                Assert.Empty(WindowsHost.Packages);
            }
        }

        [Fact]
        public async Task FinishShowsTheWarningsOfTheInstall()
        {
            using (var setup = new TestSetup())
            {
                // A missing redistributable yields a warning, not a failure: the install still
                // reaches Finish and shows the warning by its template key.
                File.Delete(setup.Repository.AppRepository.AppPackage.RedistPath);
                var welcome = OpenWizard(setup);
                welcome.IsEulaAccepted = true;

                await welcome.InstallAsync();

                var finish = Assert.IsType<FinishViewModel>(setup.Repository.MainViewModel.CurrentStep);
                Assert.Equal(new[] { "WARNING_REDISTRIBUTABLES_FAILED" }, finish.Warnings);
                Assert.False(finish.NeedReboot);
                finish.CloseCommand.Execute(null);
                // Closing from Finish after a warning still reports SUCCESS.
                Assert.Equal(WindowsError.SUCCESS, setup.ExitCode);
            }
        }

        [Fact]
        public async Task FailingInstallReachesTheErrorStepWithItsMessage()
        {
            using (var setup = new TestSetup())
            {
                // Deleting the INF makes the driver step fail. The error step is expected to show
                // the driver failure message and the code as "0x" followed by eight hex digits.
                File.Delete(setup.Repository.InfRepository.NvmeMpDocument.Path);
                var welcome = OpenWizard(setup);
                welcome.IsEulaAccepted = true;

                await welcome.InstallAsync();

                var error = Assert.IsType<ErrorViewModel>(setup.Repository.MainViewModel.CurrentStep);
                Assert.Equal(Resources.ERROR_DRIVER_INSTALLATION_FAILED, error.Message);
                Assert.Equal("0x00000190", error.ErrorCode);
                error.CloseCommand.Execute(null);
                Assert.Equal(WindowsError.INSTALL_FAILURE, setup.ExitCode);
            }
        }

        [Fact]
        public void ClosingAsksFirstAndIsOffWhileInstalling()
        {
            using (var setup = new TestSetup())
            {
                var main = (MainViewModel)setup.Repository.MainViewModel;
                OpenWizard(setup);

                // The first close only opens the confirmation dialog and sets no exit code.
                // Cancelling hides it, and closing then confirming exits with INSTALL_USEREXIT.
                main.CloseCommand.Execute(null);
                Assert.True(main.IsCloseDialogOpen);
                Assert.Null(setup.ExitCode);
                main.CancelCloseCommand.Execute(null);
                Assert.False(main.IsCloseDialogOpen);
                main.CloseCommand.Execute(null);
                main.ConfirmCloseCommand.Execute(null);
                Assert.Equal(WindowsError.INSTALL_USEREXIT, setup.ExitCode);

                // Only the presence of a progress step matters here, hence the null collaborators;
                // while it is current, closing is disabled.
                main.SwitchStep(new ProgressViewModel(setup.Repository.Router, null, null, setup.Logger));
                Assert.False(main.IsCloseButtonEnabled);
                Assert.False(main.CloseCommand.CanExecute(null));
            }
        }

        [Fact]
        public async Task TelemetryConsentAlsoInstallsTheClient()
        {
            using (var setup = new TestSetup())
            {
                var client = setup.Repository.ClientAppRepository.ClientAppPackage;
                File.Delete(client.ClientAppTempPath);
                var welcome = OpenWizard(setup);
                welcome.IsEulaAccepted = true;
                // With telemetry consent, the last mode set on the setup config is expected to be
                // ClientAppInstallation, and the deleted client copy is expected to reappear.
                welcome.IsTelemetryConsentGiven = true;

                await welcome.InstallAsync();

                Assert.IsType<FinishViewModel>(setup.Repository.MainViewModel.CurrentStep);
                Assert.Equal(SetupMode.ClientAppInstallation, setup.Repository.SetupConfig.SetupMode);
                Assert.True(File.Exists(client.ClientAppTempPath));
            }
        }

        [Fact]
        public void ErrorCodesHandlerSplitsWarningsFromFatalErrors()
        {
            var handler = new ErrorCodesHandler();
            // One code of each kind is given: the UI failure counts as a warning and the driver
            // failure as fatal.
            var codes = new[] { SetupCore.Interfaces.InternalErrorCode.Ui_InstallationFailed, SetupCore.Interfaces.InternalErrorCode.DriverInstaller_InstallationFailed };

            Assert.Equal(new[] { SetupCore.Interfaces.InternalErrorCode.DriverInstaller_InstallationFailed }, handler.GetFatalErrors(codes).ToArray());
            Assert.Equal(new[] { "WARNING_UI_INSTALLATION_FAILED" }, handler.GetFilteredWarningsDataTemplates(codes));
            // An exception that is not a SetupException falls back to the generic message.
            Assert.Equal(Resources.ERROR_GENERIC, handler.GetUserFriendlyMessage(new System.Exception()));
            // Every enum value must map to a non-empty message through the exception overload, and
            // every value except Unknown must map to a message of its own rather than the generic
            // one. The code's name serves as the assertion's failure message.
            foreach (SetupCore.Interfaces.InternalErrorCode code in System.Enum.GetValues(typeof(SetupCore.Interfaces.InternalErrorCode)))
            {
                Assert.False(string.IsNullOrEmpty(handler.GetUserFriendlyMessage(new SetupException(code, string.Empty))));
                Assert.True(code == SetupCore.Interfaces.InternalErrorCode.Unknown || handler.GetUserFriendlyMessage(code) != Resources.ERROR_GENERIC, code.ToString());
            }
        }
    }
}
