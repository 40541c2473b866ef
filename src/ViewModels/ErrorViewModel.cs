/*
 * Error step: shows the handler's user-friendly text and the hex internal code of a setup
 * exception. Closing it ends setup with INSTALL_FAILURE.
 */
using System.Windows.Input;
using SetupCore;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.ViewModels;

namespace SetupLanbero.ViewModels
{
    public class ErrorViewModel : StepViewModelBase
    {
        public ErrorViewModel(IWizardRouter router, IErrorCodesHandler errorCodesHandler, SetupException exception)
            : base(router)
        {
            Message = errorCodesHandler.GetUserFriendlyMessage(exception);
            // Casts the code to int and prints eight upper-case hex digits, e.g. a code of 26
            // gives 0x0000001A.
            ErrorCode = $"0x{(int)exception.InternalErrorCode:X8}";
            CloseCommand = new RelayCommand(() => Router.Close(CloseCode));
        }

        public override string ViewName => "ErrorView";

        public override WindowsError CloseCode => WindowsError.INSTALL_FAILURE;

        public string Message { get; }

        public string ErrorCode { get; }

        public string SupportLink => "https://support-portal.example/en/support";

        public ICommand CloseCommand { get; }
    }
}
