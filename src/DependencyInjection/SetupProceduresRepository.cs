/*
 * Maps the configured setup mode to one of five procedure objects supplied at construction. Every
 * call returns those same instances instead of creating new ones.
 */
using SetupCore;
using SetupCore.Interfaces;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Config;
using SetupLanbero.Interfaces.SetupProcedures;
using Interfaces = SetupLanbero.Interfaces;

namespace SetupLanbero.DependencyInjection
{
    public class SetupProceduresRepository : Interfaces.IFactory<ISetupProcedure, IConfig>
    {
        private readonly ISetupProcedure _appSetup;
        private readonly ISetupProcedure _clientAppSetup;
        private readonly ISetupProcedure _driversSetup;
        private readonly ISetupProcedure _fullSetup;
        private readonly IExtractDriversSetupProcedure _extractDrivers;

        public SetupProceduresRepository(ISetupProcedure driversSetup,
            ISetupProcedure clientAppSetup, ISetupProcedure appSetup, ISetupProcedure fullSetup, IExtractDriversSetupProcedure extractDrivers)
        {
            _appSetup = appSetup;
            _clientAppSetup = clientAppSetup;
            _fullSetup = fullSetup;
            _driversSetup = driversSetup;
            _extractDrivers = extractDrivers;
        }

        /// <summary>
        /// Repeated requests for one mode yield the same object. Help, and any mode not listed,
        /// throws SetupException with SetupProcedure_UnexpectedSetupMode.
        /// </summary>
        public ISetupProcedure Create(IConfig args)
        {
            switch (args.SetupMode)
            {
                case SetupMode.InstallApp:
                    return _appSetup;
                case SetupMode.InstallDrivers:
                    return _driversSetup;
                case SetupMode.ClientAppInstallation:
                    return _clientAppSetup;
                case SetupMode.FullInstallation:
                    return _fullSetup;
                case SetupMode.ExtractDrivers:
                    // Writes onto the shared extract procedure, so a later call with a different
                    // path changes the destination for every holder of that instance.
                    _extractDrivers.DestinationRootDirectory = args.ExtractDriversRootPath;
                    return _extractDrivers;

                case SetupMode.Help:
                default:
                    throw new SetupException(InternalErrorCode.SetupProcedure_UnexpectedSetupMode,
                        $"There's no valid setup procedure for mode {args.SetupMode}");
            }
        }
    }
}
