/*
 * Handles the "extractdrivers" option, which takes one path parameter and has no short name.
 * Validate checks only that the root of the resolved path exists. SetConfig switches to
 * ExtractDrivers mode, forces silent mode and stores the path in full form.
 */
using System.Collections.Generic;
using System.Linq;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    public class ExtractDriversCommandLineOption : CommandLineOptionBase
    {
        private readonly IFileSystem _fileSystem;
        public override IEnumerable<string> ParamsNames { get; } = new[] { "path" };

        public ExtractDriversCommandLineOption(IFileSystem fileSystem)
        {
            // This call gives no parameter name, unlike the config checks below.
            fileSystem.ThrowOnNull();
            _fileSystem = fileSystem;
        }

        public override string FullName => "extractdrivers";

        public override int ParamsNumber => 1;

        public override string Description => "Extracts drivers to MUP defined folder structure";

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));
            parameters.ThrowOnNull(nameof(parameters));

            config.SetupMode = SetupMode.ExtractDrivers;
            config.SilentMode = true;
            // The stored value is the resolved full path rather than the text as typed, so a
            // relative folder is fixed against the current location when parsing happens.
            config.ExtractDriversRootPath = _fileSystem.Path.GetFullPath(parameters.Single());
        }

        public override void Validate(IEnumerable<string> parameters)
        {
            parameters.ThrowOnNull(nameof(parameters));
            // The try also catches the "root does not exist" exception thrown inside it. Callers
            // therefore always see the outer "is invalid" error, with the specific cause as its
            // inner exception.
            try
            {
                var path = parameters.Single();
                var directoryPath = _fileSystem.Path.GetFullPath(path);
                // Only the root is tested: "C:\new\folder" passes even if the folder is absent,
                // while a path on a drive that is not present fails.
                if (!_fileSystem.Directory.Exists(_fileSystem.Path.GetPathRoot(directoryPath)))
                {
                    throw new CommandLineParserException(SetupCore.Interfaces.InternalErrorCode.CommandLineParser_InvalidPath, $"Root path does not exists.");
                }
            }
            catch (System.Exception e)
            {
                throw new CommandLineParserException(SetupCore.Interfaces.InternalErrorCode.CommandLineParser_InvalidPath, $"Extract drivers root path is invalid.", e);
            }
        }
    }
}
