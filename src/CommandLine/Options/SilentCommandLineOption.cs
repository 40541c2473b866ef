/*
 * Public switch that turns on silent mode and, when no setup mode has been chosen, makes the run a
 * full installation.
 */
using System.Collections.Generic;
using SetupCore.Interfaces.Extensions;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    /// <summary>
    /// Matches "/s" or "/silent": no wizard. With no other mode chosen, it installs everything.
    /// </summary>
    public class SilentCommandLineOption : CommandLineOptionBase
    {
        public override string ShortName => "s";

        public override string FullName => "silent";

        public override string Description => "Silent installation of the driver and the toolkit app, without the wizard. Requires /acceptEULA.";

        public override bool Public => true;

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            config.SilentMode = true;
            // Only an unset mode is filled. Used with /onlyapp, the result is InstallApp in either
            // order: if /onlyapp runs first its mode is kept here, and if it runs second it
            // overwrites this one.
            if (config.SetupMode == SetupMode.NotSet)
            {
                config.SetupMode = SetupMode.FullInstallation;
            }
        }
    }
}
