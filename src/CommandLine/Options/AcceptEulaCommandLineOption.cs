/*
 * Handles the "accepteula" option, which has no short name, takes no parameters and is marked
 * Public. It only sets EulaAccepted to true and leaves the setup mode as other options set it.
 */
using System.Collections.Generic;
using SetupCore.Interfaces.Extensions;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    public class AcceptEulaCommandLineOption : CommandLineOptionBase
    {
        public override string Description => "This option is mandatory while silent install and means that you accept the End User License Agreement (EULA)\n" +
                                              "Please read the EULA in the GUI installer before accepting it on the command line.";

        public override string FullName => "accepteula";
        public override bool Public => true;

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            config.EulaAccepted = true;
        }
    }
}
