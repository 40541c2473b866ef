/*
 * Common base of wizard steps: each names its view and exit code, may forbid closing, and reaches
 * the router to move on.
 */
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.ViewModels;

namespace SetupLanbero.ViewModels
{
    public abstract class StepViewModelBase : ViewModelBase, IStepViewModel
    {
        protected StepViewModelBase(IWizardRouter router)
        {
            Router = router;
        }

        public abstract string ViewName { get; }

        /// <summary>
        /// True unless a step overrides it; the main window disables its close button while this is
        /// false.
        /// </summary>
        public virtual bool CanClose => true;

        public abstract WindowsError CloseCode { get; }

        protected IWizardRouter Router { get; }
    }
}
