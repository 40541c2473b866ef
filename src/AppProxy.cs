/*
 * Builds the logger and file system, then runs in stages. It parses and validates the command
 * line, reconfigures logging from the parsed switches, prints help when asked, and finally creates
 * and runs the WPF App. Parse failures return INVALID_COMMAND_LINE before any window exists and
 * help returns SUCCESS, so App is only built for a configuration that passed validation. The class
 * derives from MarshalByRefObject, and the value RunApp returns travels back through Program.Main
 * as the process exit code.
 */
using System.IO;
using System.Windows;
using Localization.Languages;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.SystemApi;
using SetupCore.SystemApi;
using SetupLanbero.Interfaces;
using SetupLanbero.Tools;
using SetupLanbero.Tools.Formatters;
using SetupLanbero.Tools.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SetupLanbero
{
    internal class AppProxy : MarshalByRefObject
    {
        /// <summary>
        /// Appended to the log file name to form the archive name; SetupStorage.log, for example,
        /// becomes SetupStorage.log.old.
        /// </summary>
        private const string defaultLogArchiveSuffix = ".old";

        private IFileSystem _fileSystem;       
        private ILogger _logger;
        private ContrastThemeProvider _contrastThemeProvider;

        /// <summary>
        /// The logger starts with the default configuration so that command-line parsing itself can
        /// be logged. The two factories give it directory and file wrappers built over the same
        /// file system.
        /// </summary>
        internal AppProxy()
        {
            ILoggerConfig loggerConfig = GetLoggerConfig();
            var objectDecoder = new ObjectDecoder();
            // Each entry is written as level, timestamp and message, separated by a vertical bar.
            var logEntryFormatter = new LogEntryFormatter(new[] { LogOutputField.LEVEL, LogOutputField.DATE_TIME, LogOutputField.MESSAGE }, "yyyy/MM/dd HH:mm:ss", "|");
            _fileSystem = new FileSystem();
            _contrastThemeProvider = new ContrastThemeProvider();

            // dependencies creation
            _logger = new Logger(
                loggerConfig,
                objectDecoder,
                logEntryFormatter,
                _fileSystem,
                (string dir) => new SetupCore.SecureDirectory(_fileSystem, dir),
                (string file) => new SetupCore.SecureFile(_fileSystem, file));
        }

        internal int RunApp(string[] args)
        {
            _logger.Info("Start");
            _logger.Info("Command: " + string.Join(" ", Environment.GetCommandLineArgs()));
            _logger.Info($"InstallerVersion: {PackageVersions.InstallerVersion} KitVersion: {PackageVersions.KitVersion}");

            Config config = new Config();
            CommandLine.CommandLineParser parser;
            // stage1: parsing command line
            try
            {
                parser = new CommandLine.CommandLineParser(_logger, _fileSystem);
                parser.Parse(args, config);
                // Only part of the configuration is checked at this stage, and failures surface as
                // the exceptions caught below.
                config.Validate(); // this first validation will check "SetupMode" and "SetupDirectory" switches
            }
            catch (CommandLine.CommandLineParserException ex)
            {
                _logger.Error(ex);
                LogExitMessage(WindowsError.INVALID_COMMAND_LINE);
                return (int)WindowsError.INVALID_COMMAND_LINE;
            }
            catch (AggregateException ex)
            {
                // A missing EULA acceptance arrives inside an AggregateException. Only that case
                // writes guidance to a console attached for the purpose, but every aggregate
                // failure returns INVALID_COMMAND_LINE.
                if (ex.InnerExceptions.OfType<CommandLine.CommandLineParserException>().Any(c => c.InternalErrorCode == InternalErrorCode.Setup_Eula_Not_Accepted))
                {
                    ConsoleManager.AttachConsole();
                    Console.WriteLine("The silent mode installation (/s) requires confirmation of End User License Agreement by providing mandatory command line option /acceptEULA.");
                    Console.WriteLine("Please read the EULA in the GUI installer before accepting it on the command line.");
                    ConsoleManager.DetachConsole();
                }

                _logger.Error(ex);
                LogExitMessage(WindowsError.INVALID_COMMAND_LINE);
                return (int)WindowsError.INVALID_COMMAND_LINE;
            }

            // stage2: changing the internal logger for the application after correct switches have been read
            if (!string.IsNullOrEmpty(config.LogDirPath) || !string.IsNullOrEmpty(config.LogFilePath))
            {
                var loggerConfig = GetLoggerConfig(config.LogDirPath, config.LogFilePath, config.ReportFileSwitch);
                _logger.ChangeConfig(loggerConfig);
            }

            //Print command line help if there is only /? switch used in command line
            if(config.SetupMode == SetupMode.Help)
            {
                // parser is definitely assigned here, because every catch block above returns.
                PrintHelpToConsole(parser.AvailableOptions);
                _logger.Info("Help printed to console.");
                LogExitMessage(WindowsError.SUCCESS);
                return (int)WindowsError.SUCCESS;
            }

            //Initialize Main view and view model later after command line switches verification was successful
            App app = new App(_logger, _fileSystem, config, _contrastThemeProvider);           
            app.InitializeComponent();           
            return app.Run();
        }

        private void LogExitMessage(WindowsError windowsError)
        {
            _logger.Info($"Exit with error code: {windowsError}({(int)windowsError:D})");
        }

        /// <summary>
        /// Lists only options flagged Public, each followed by its description, on a console
        /// attached for the duration. An option with FullName log, ShortName l and one parameter
        /// named path, for example, prints [ -log | -l ] &lt;path&gt;.
        /// </summary>
        private static void PrintHelpToConsole(IEnumerable<CommandLine.Options.ICommandLineOption> availableOptions)
        {
            ConsoleManager.AttachConsole();
            Console.WriteLine();
            Console.WriteLine($"Lanbero Technology Setup [Driver Version: {PackageVersions.KitVersion}]");
            Console.WriteLine("Lanbero Technology. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine($"Help for Setup Command-Line Options:");
            Console.WriteLine($"NOTE: Setup flags are NOT case sensitive (i.e. 'a' or 'A' has the same flag value)");
            Console.WriteLine();

            foreach (var option in availableOptions.Where(o => o.Public))
            {
                Console.Write("[ -" + option.FullName);
                string paramsView = string.Empty;
                if (option.ParamsNumber > 0)
                {
                    paramsView = string.Join(" ", option.ParamsNames.Select(n => $"<{n}>"));
                }

                if (option.ShortName.IsNotNull())
                {
                    Console.WriteLine(" | -" + option.ShortName + " ] " + paramsView);
                }
                else
                {
                    Console.WriteLine(" ] " + paramsView);
                }

                Console.WriteLine(option.Description);
                Console.WriteLine();
            }

            ConsoleManager.DetachConsole();
        }

        /// <summary>
        /// A full log file path overrides both the directory and the default file name;
        /// D:\out\setup.log, for example, gives directory D:\out and file setup.log. When neither
        /// is given, the logger's default directory is used. Archiving starts once the log exceeds
        /// 10 MiB.
        /// </summary>
        private ILoggerConfig GetLoggerConfig(string logsDirPath = null, string mainLogFilePath = null, bool reportFileSwitch = false)
        {
            string logFileName = "SetupStorage.log";

            if (!string.IsNullOrEmpty(mainLogFilePath))
            {
                logsDirPath = _fileSystem.Path.GetDirectoryName(mainLogFilePath);
                logFileName = _fileSystem.Path.GetFileName(mainLogFilePath);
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
                ArchiveAboveSize = 10 * 1024 * 1024,
                ReportFileSwitchUsed = reportFileSwitch
            };
        }
    }
}
