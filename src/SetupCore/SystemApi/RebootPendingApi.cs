using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces;
using SetupCore.Interfaces.SystemApi;

namespace SetupCore.SystemApi
{
    /// <summary>
    /// Keeps the pending reboot as a global atom: it lasts until Windows restarts, so a later run
    /// of the setup in the same session sees it.
    /// </summary>
    public class RebootPendingApi : IRebootPendingApi
    {
        private const string RebootPendingAtom = "SetupLanbero_RebootPending";
        private readonly ILogger _logger;
        private readonly IGlobalAtomApi _globalAtomApi;

        public RebootPendingApi(ILogger logger, IGlobalAtomApi globalAtomApi)
        {
            _logger = logger;
            _globalAtomApi = globalAtomApi;
        }

        /// <summary>
        /// Setting false leaves the atom: only a restart clears it.
        /// </summary>
        public bool IsRebootPending
        {
            get => _globalAtomApi.Exists(RebootPendingAtom);
            set
            {
                if (value && !_globalAtomApi.Exists(RebootPendingAtom))
                {
                    _logger.Info("Reboot pending.");
                    _globalAtomApi.Add(RebootPendingAtom);
                }
            }
        }
    }
}
