/*
 * Starts the setup program: builds the logger and shared services, parses and validates the
 * command line, then returns an error, prints help, or runs the WPF App. The returned integer is
 * the process exit code. AppProxy derives from MarshalByRefObject, so it can be called across
 * application domains. The constructor's default log configuration is replaced once the command
 * line names a log directory or file. Command-line failures return INVALID_COMMAND_LINE, and a
 * missing setup mode returns SUCCESS after writing help to the parent console through
 * ConsoleManager.
 */
using Core;
using Core.CommandLine;
using Core.Config;
using Core.SystemApi;
using Interfaces;
using Interfaces.Core.SystemApi;
using SetupLanbero.Tools;
using SetupLanbero.Tools.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.Logging;
using Core.CommandLine.Options;
using Interfaces.Core;
using Interfaces.Utils;

namespace SetupLanbero
{
	class AppProxy : MarshalByRefObject
    {
        internal AppProxy()
        {
            var logConfig = this.GetLoggerConfig();
            var objectDecoder = new ObjectDecoder();
            // Each log line holds level, date-time and message joined by '|'.
            var logEntryFormatter = new LogEntryFormatter(new[] { LogOutputField.LEVEL, LogOutputField.DATE_TIME, LogOutputField.MESSAGE }, "yyyy/MM/dd HH:mm:ss", "|");
            this._fileSystem = new FileSystem();
            this._contrastThemeProvider = new ContrastThemeProvider();
            // The same _fileSystem instance backs the logger's secure directory and file factories
            // and is later passed to App.
            this._logger = new Logger(logConfig, objectDecoder, logEntryFormatter, _fileSystem, dir => new SecureDirectory(_fileSystem, dir), file => new SecureFile(_fileSystem, file));
        }

        internal int RunApp(string[] args)
        {
            this._logger.Info("Start");
            this._logger.Info("Command: " + string.Join(" ", Environment.GetCommandLineArgs()));
            this._logger.Info($"InstallerVersion: {PackageVersions.InstallerVersion} KitVersion: {PackageVersions.KitVersion}");

            var config = new Config();
            CommandLineParser commandLineParser;

            try
            {
                // A CommandLineParserException or AggregateException from construction, parsing or
                // validation ends setup with INVALID_COMMAND_LINE; any other exception propagates
                // out of RunApp.
                commandLineParser = new CommandLineParser(this._logger, this._fileSystem);
                commandLineParser.Parse(args, config);
                config.Validate();
            }
            catch (CommandLineParserException ex)
            {
                this._logger.Error(ex);
                this.LogExitMessage(WindowsError.INVALID_COMMAND_LINE);
                return (int)WindowsError.INVALID_COMMAND_LINE;
            }
            catch (AggregateException aggregatedExceptions)
            {
                // A console message is shown only when an inner exception is the EULA-not-accepted
                // parser error; the logging and exit code are the same either way.
                if (aggregatedExceptions.InnerExceptions.OfType<CommandLineParserException>().Any(c => c.InternalErrorCode == InternalErrorCode.Setup_Eula_Not_Accepted))
                {
                    ConsoleManager.AttachConsole();

                    Console.WriteLine("The silent mode installation (/s) requires confirmation of End User License Agreement by providing mandatory command line option /acceptEULA.");
                    Console.WriteLine("Please read the EULA in the GUI installer before accepting it on the command line.");

                    ConsoleManager.DetachConsole();
                }

                this._logger.Error(aggregatedExceptions);
                this.LogExitMessage(WindowsError.INVALID_COMMAND_LINE);
                return (int)WindowsError.INVALID_COMMAND_LINE;
            }

            // Either value triggers a reconfiguration, and inside GetLoggerConfig a log file path
            // takes precedence over the directory.
            if (!string.IsNullOrEmpty(config.LogDirPath) || !string.IsNullOrEmpty(config.LogFilePath))
            {
                var logConfig = this.GetLoggerConfig(config.LogDirPath, config.LogFilePath, config.ReportFileSwitch);
                this._logger.ChangeConfig(logConfig);
            }

            // With no setup mode set, help is printed and the process exits with SUCCESS without
            // starting the UI.
            if (config.SetupMode == SetupMode.NotSet)
            {
                PrintHelpToConsole(commandLineParser.AvailableOptions);
                _logger.Info($"Help printed to console.");
                this.LogExitMessage(WindowsError.SUCCESS);
                return (int)WindowsError.SUCCESS;
            }

            var app = new App(this._logger, this._fileSystem, config, this._contrastThemeProvider);
            // InitializeComponent loads the application's resources before Run, whose return value
            // becomes the exit code.
            app.InitializeComponent();
            return app.Run();
        }

        private void LogExitMessage(WindowsError windowsError)
        {
            this._logger.Info($"Exit with error code: {windowsError}({windowsError:D})");
        }

        private static void PrintHelpToConsole(IEnumerable<ICommandLineOption> availableOptions)
        {
            ConsoleManager.AttachConsole();

            Console.WriteLine();
            Console.WriteLine($"Lanbero Technology Setup [Version: {PackageVersions.KitVersion}]");
            Console.WriteLine("Lanbero Technology. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Help for Setup Command-Line Options:");
            Console.WriteLine("NOTE: Setup flags are NOT case sensitive (i.e. 'a' or 'A' has the same flag value)");
            Console.WriteLine();

            // Only options marked Public are listed. For example, FullName "log", ShortName "l"
            // and one parameter "path" print "[ -log | -l ] <path>" and then the description.
            foreach (var option in availableOptions.Where(o => o.Public))
            {
                Console.Write($"[ -{option.FullName}");

                var paramsString = string.Empty;

                // Parameter names are wrapped in angle brackets and joined with spaces, and only
                // when ParamsNumber is positive.
                if (option.ParamsNumber > 0)
                {
                    paramsString = string.Join(" ", option.ParamsNames.Select(n => $"<{n}>"));
                }

                if (option.ShortName.IsNotNull())
                {
                    Console.WriteLine($" | -{option.ShortName} ] {paramsString}");
                }
                else
                {
                    Console.WriteLine($" ] {paramsString}");
                }

                Console.WriteLine(option.Description);
                Console.WriteLine();
            }

            // Detaching comes after every write, so no help text is lost.
            ConsoleManager.DetachConsole();
        }

        /// <summary>
        /// A full file path is split into directory and name, overriding logsDirPath. For example,
        /// "C:\Logs\x.log" gives directory "C:\Logs", file "x.log" and archive "x.log.old". A bare
        /// file name yields an empty directory, so the Logger default directory is used.
        /// </summary>
        private ILoggerConfig GetLoggerConfig(string logsDirPath = null, string mainLogFilePath = null, bool reportFileSwitch = false)
        {
            var logFileName = "SetupStorage.log";

            if (!string.IsNullOrEmpty(mainLogFilePath))
            {
                logsDirPath = this._fileSystem.Path.GetDirectoryName(mainLogFilePath);
                logFileName = this._fileSystem.Path.GetFileName(mainLogFilePath);
            }

            if (string.IsNullOrEmpty(logsDirPath))
            {
                logsDirPath = Logger.GetDefaultLogDirectoryName();
            }

            return new LoggerConfig()
            {
                LogDirPath = logsDirPath,
                LogFileName = logFileName,
                ArchiveFileName = logFileName + defaultLogArchiveSuffix,
                ArchiveAboveSize = DefaultLogFileSizeLimit,
                ReportFileSwitchUsed = reportFileSwitch
            };
        }

        #region Private fields
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes, used as ArchiveAboveSize.
        /// </summary>
        private const int DefaultLogFileSizeLimit = 10 * 1024 * 1024;
        private const string defaultLogArchiveSuffix = ".old";
        private IFileSystem _fileSystem;
        private ILogger _logger;
        private ContrastThemeProvider _contrastThemeProvider;
        #endregion
    }
}
