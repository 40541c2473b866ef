using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SetupCore;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.SetupProcedures;
using SetupLanbero.Interfaces.ViewModels;
using SetupCore.Interfaces.SystemApi;

namespace SetupLanbero.ViewModels
{
    /// <summary>
    /// The warnings of the installation and, when a reboot is needed, restart now or later. The
    /// wizard opens it without a result only when a reboot is already pending.
    /// </summary>
    public class FinishViewModel : StepViewModelBase
    {
        private readonly Lazy<ISystemRestartApi> _systemRestartApi;
        private readonly Lazy<IErrorCodesHandler> _errorCodesHandler;
        private bool _needReboot = true;
        private IEnumerable<string> _warnings = Enumerable.Empty<string>();

        public FinishViewModel(IWizardRouter router, Lazy<ISystemRestartApi> systemRestartApi, Lazy<IErrorCodesHandler> errorCodesHandler)
            : base(router)
        {
            _systemRestartApi = systemRestartApi;
            _errorCodesHandler = errorCodesHandler;
            RestartNowCommand = new RelayCommand(RestartNow, () => NeedReboot);
            CloseCommand = new RelayCommand(() => Router.Close(CloseCode));
        }

        public override string ViewName => "FinishView";

        public override WindowsError CloseCode => NeedReboot ? WindowsError.SUCCESS_REBOOT_REQUIRED : WindowsError.SUCCESS;

        public bool NeedReboot
        {
            get => _needReboot;
            private set => SetProperty(ref _needReboot, value);
        }

        /// <summary>
        /// The data template keys of the warnings to show.
        /// </summary>
        public IEnumerable<string> Warnings
        {
            get => _warnings;
            private set => SetProperty(ref _warnings, value);
        }

        public ICommand RestartNowCommand { get; }

        /// <summary>
        /// Closes the setup; with a reboot needed, this is restart later.
        /// </summary>
        public ICommand CloseCommand { get; }

        public void SetResult(ISetupResult result)
        {
            NeedReboot = result.NeedReboot;
            Warnings = _errorCodesHandler.Value.GetFilteredWarningsDataTemplates(result.Errors);
            ((RelayCommand)RestartNowCommand).RaiseCanExecuteChanged();
        }

        private void RestartNow()
        {
            try
            {
                _systemRestartApi.Value.Restart();
                Router.Close(CloseCode);
            }
            catch (SetupException e)
            {
                Router.MoveToErrorStep(e);
            }
        }
    }
}
