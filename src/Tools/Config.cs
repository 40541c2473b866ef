/*
 * Holds the options the command line chose. Validate checks the one rule between them: a silent
 * run that would install needs the EULA accepted.
 */
using System;
using SetupCore.Interfaces;
using SetupLanbero.CommandLine;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.Tools
{
    /// <summary>
    /// What the command line chose.
    /// </summary>
    public class Config : IConfig
    {
        public SetupMode SetupMode { get; set; }

        public bool SilentMode { get; set; }

        public bool EulaAccepted { get; set; }

        public bool OnlyDriver { get; set; }

        public bool OnlyApp { get; set; }

        public string LogDirPath { get; set; }

        public string LogFilePath { get; set; }

        public bool ReportFileSwitch { get; set; }

        public string ExtractDriversRootPath { get; set; }

        /// <summary>
        /// A silent run that installs needs /acceptEULA; help and extraction install nothing.
        /// </summary>
        public void Validate()
        {
            // Silent Help or ExtractDrivers passes without /acceptEULA; any other silent mode
            // without it throws.
            if (SilentMode && !EulaAccepted && SetupMode != SetupMode.Help && SetupMode != SetupMode.ExtractDrivers)
            {
                // The error comes wrapped in an AggregateException with one inner
                // CommandLineParserException, whose code Setup_Eula_Not_Accepted selects
                // ERROR_EULA_NOT_ACCEPTED.
                throw new AggregateException("Command line validation failed.",
                    new CommandLineParserException(InternalErrorCode.Setup_Eula_Not_Accepted, "Silent installation requires /acceptEULA."));
            }
        }
    }
}
