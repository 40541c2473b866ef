// Stand-in for Windows' global atom table: the atoms live in the host stand-in (WindowsHost)
// until the process ends, as Windows keeps them until it restarts.
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.SystemApi;

namespace SetupCore.SystemApi
{
    public class GlobalAtomApi : IGlobalAtomApi
    {
        private readonly ILogger _logger;

        public GlobalAtomApi(ILogger logger)
        {
            _logger = logger;
        }

        public bool Exists(string name) => WindowsHost.Atoms.Contains(name);

        public void Add(string name)
        {
            _logger.Info($"Adding global atom {name}");
            WindowsHost.Atoms.Add(name);
        }
    }
}
