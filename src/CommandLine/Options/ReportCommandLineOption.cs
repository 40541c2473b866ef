/*
 * Handles the "r" or "report" option, whose single path parameter is stored as LogDirPath exactly
 * as typed, without resolving it. Validate rejects a path that cannot be parsed, whose root does
 * not exist, or whose last segment is blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    public class ReportCommandLineOption : CommandLineOptionBase
    {
        private readonly IFileSystem _fileSystem;
        public override IEnumerable<string> ParamsNames { get; } = new[] { "path" };

        public ReportCommandLineOption(IFileSystem fileSystem)
        {
            fileSystem.ThrowOnNull();
            _fileSystem = fileSystem;
        }

        public override string ShortName => "r";

        public override string FullName => "report";

        public override int ParamsNumber => 1;

        public override string Description => "Changes the default log directory path.";
        public override bool Public => true;

        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));
            parameters.ThrowOnNull(nameof(parameters));

            // Single is safe here only because the parser passes exactly ParamsNumber values,
            // which is 1.
            config.LogDirPath = parameters.Single();
        }

        public override void Validate(IEnumerable<string> parameters)
        {
            parameters.ThrowOnNull(nameof(parameters));

            // The parser always supplies one value, so First gives the same value that SetConfig
            // reads with Single.
            var path = parameters.First();

            string filename;
            string root;
            try
            {
                var fullPath = _fileSystem.Path.GetFullPath(path);
                // The file name comes from the text as typed and the root from the resolved path,
                // so a relative "logs" is checked against the root of the current location.
                filename = _fileSystem.Path.GetFileName(path);
                root = _fileSystem.Path.GetPathRoot(fullPath);
            }
            catch (Exception e)
            {
                // Only parse errors from the path calls are wrapped here; the two checks below
                // throw their own codes directly.
                throw new CommandLineParserException(SetupCore.Interfaces.InternalErrorCode.CommandLineParser_InvalidPath, "Invalid path", e);
            }

            if (!_fileSystem.Directory.Exists(root))
            {
                throw new CommandLineParserException(SetupCore.Interfaces.InternalErrorCode.CommandLineParser_InvalidPath, $"Root path does not exist");
            }

            // A path that ends in a separator has an empty last segment, so "C:\logs\" fails with
            // NoFileNameInPath while "C:\logs" passes.
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new CommandLineParserException(SetupCore.Interfaces.InternalErrorCode.CommandLineParser_NoFileNameInPath, $"No filename in path");
            }
        }
    }
}
