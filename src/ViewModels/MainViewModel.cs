/*
 * SwitchStep is the entry point for every new step, and whether closing is allowed comes from that
 * step. The close action passed in receives the exit code of whichever step is current when the
 * user confirms.
 */
using System;
using System.Windows.Input;
using Localization.Languages;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.ViewModels;

namespace SetupLanbero.ViewModels
{
    /// <summary>
    /// The wizard window: the current step, the loading panel and the close dialog. Closing asks
    /// first and ends with the exit code of the current step.
    /// </summary>
    public class MainViewModel : ViewModelBase, IMainViewModel
    {
        private readonly Action<WindowsError> _closeAction;
        private IStepViewModel _currentStep;
        private bool _isLoadingPanelOpened = true;
        private bool _isCloseDialogOpen;
        private bool _isCloseButtonEnabled = true;

        public MainViewModel(Action<WindowsError> closeAction)
        {
            _closeAction = closeAction;
            // Enabled only while IsCloseButtonEnabled is true; its setter raises CanExecuteChanged
            // so bound buttons re-query.
            CloseCommand = new RelayCommand(() => IsCloseDialogOpen = true, () => IsCloseButtonEnabled);
            // Before any step is shown, confirming closes with INSTALL_USEREXIT.
            ConfirmCloseCommand = new RelayCommand(() => InvokeApplicationClose(CurrentStep?.CloseCode ?? WindowsError.INSTALL_USEREXIT));
            CancelCloseCommand = new RelayCommand(() => IsCloseDialogOpen = false);
        }

        public IStepViewModel CurrentStep
        {
            get => _currentStep;
            private set => SetProperty(ref _currentStep, value);
        }

        public bool IsLoadingPanelOpened
        {
            get => _isLoadingPanelOpened;
            set => SetProperty(ref _isLoadingPanelOpened, value);
        }

        public bool IsCloseDialogOpen
        {
            get => _isCloseDialogOpen;
            // The value is ANDed with IsCloseButtonEnabled, so the dialog cannot open during a
            // step that forbids closing, such as the progress step, even when set from outside.
            set => SetProperty(ref _isCloseDialogOpen, value && IsCloseButtonEnabled);
        }

        public object CloseDialogContent => Resources.CLOSE_DIALOG_QUESTION;

        public bool IsCloseButtonEnabled
        {
            get => _isCloseButtonEnabled;
            private set
            {
                // CanExecuteChanged is raised even when the value did not change; this only makes
                // the command re-query.
                SetProperty(ref _isCloseButtonEnabled, value);
                ((RelayCommand)CloseCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Opens the close dialog.
        /// </summary>
        public ICommand CloseCommand { get; }

        public ICommand ConfirmCloseCommand { get; }

        public ICommand CancelCloseCommand { get; }

        /// <summary>
        /// Close enablement is updated before the dialog is reset. Any open dialog is shut on each
        /// step change, so a question asked during one step is not answered under the next step's
        /// exit code.
        /// </summary>
        public void SwitchStep(IStepViewModel step)
        {
            CurrentStep = step;
            IsCloseButtonEnabled = step.CanClose;
            IsCloseDialogOpen = false;
        }

        /// <summary>
        /// Confirming calls this directly and does not ask again.
        /// </summary>
        public void InvokeApplicationClose(WindowsError exitCode) => _closeAction(exitCode);
    }
}
