/*
 * Handles the "help" option, also reachable as "/?" or "-?". It sets the Help setup mode and takes
 * no parameters. A later option that sets SetupMode overrides it, since options apply in
 * command-line order.
 */
using System.Collections.Generic;
using SetupCore.Interfaces.Extensions;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    public class HelpCommandLineOption : CommandLineOptionBase
    {
        public override string ShortName => "?";

        public override string FullName => "help";

        public override string Description => "Display this help.";

        public override bool Public => true;

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            config.SetupMode = SetupMode.Help;
        }
    }
}
