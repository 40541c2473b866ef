/*
 * Public switch that marks the config as app-only and sets the setup mode to installing the app.
 */
using System.Collections.Generic;
using SetupCore.Interfaces.Extensions;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    /// <summary>
    /// Matches "/a" or "/onlyapp": the toolkit app and its redistributable only.
    /// </summary>
    public class OnlyAppCommandLineOption : CommandLineOptionBase
    {
        public override string ShortName => "a";

        public override string FullName => "onlyapp";

        public override string Description => "Install only Lanbero toolkit app.";

        public override bool Public => true;

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            config.OnlyApp = true;
            // Set unconditionally, so it replaces any mode already in the config, including the
            // FullInstallation that /silent picks when no mode is set.
            config.SetupMode = SetupMode.InstallApp;
        }
    }
}
