/*
 * Derives from the /report option, so the path is checked the same way, and takes one "file"
 * parameter. SetConfig stores that parameter as the log file path and sets ReportFileSwitch.
 */
using System.Collections.Generic;
using System.Linq;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    /// <summary>
    /// Takes one file path, checked as /report checks its path, and logs to that file.
    /// </summary>
    public class ReportFileCommandLineOption : ReportCommandLineOption
    {
        public ReportFileCommandLineOption(IFileSystem fileSystem)
            : base(fileSystem)
        {
        }

        public override IEnumerable<string> ParamsNames { get; } = new[] { "file" };

        /// <summary>
        /// Null: this option has no short form.
        /// </summary>
        public override string ShortName => null;

        public override string FullName => "reportfile";

        public override string Description => "Writes the log to the given file.";

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));
            parameters.ThrowOnNull(nameof(parameters));

            // Single throws unless exactly one parameter is passed.
            config.LogFilePath = parameters.Single();
            config.ReportFileSwitch = true;
        }
    }
}
