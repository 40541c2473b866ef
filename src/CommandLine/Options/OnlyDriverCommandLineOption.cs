/*
 * Handles the "o" or "onlydriver" option, which sets OnlyDriver and the InstallDrivers setup mode.
 * The mode is written by several options and the last one wins: "/onlydriver /extractdrivers X"
 * ends in ExtractDrivers mode while OnlyDriver stays true.
 */
using System.Collections.Generic;
using SetupCore.Interfaces.Extensions;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    public class OnlyDriverCommandLineOption : CommandLineOptionBase
    {
        public override string ShortName => "o";

        public override string FullName => "onlydriver";

        public override string Description => "Install only Lanbero NVMe driver.";

        public override bool Public => true;

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            config.OnlyDriver = true;
            config.SetupMode = SetupMode.InstallDrivers;
        }
    }
}
