/*
 * Applies the program's argument array to an IConfig. Parse reads the arguments in order from a
 * queue. A token that looks like an option is matched, ignoring case, against the option list
 * built in the constructor. An option that takes parameters dequeues the tokens after it and
 * validates them, and then writes to the config. Tokens and option names that are not recognised
 * are only logged. Exceptions from each option are collected so that parsing goes on, and they are
 * thrown together at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.CommandLine.Options;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine
{
    public class CommandLineParser
    {
        private const string OptionGroup = "optionName";
        /// <summary>
        /// A prefix counts only at the start of a token or after whitespace, so "/r", "-r" and
        /// "--report" match and "C:\my-dir" does not; a value that itself begins with "/" or "-" is
        /// taken as an option.
        /// </summary>
        private readonly string OptionPattern = @"(?:^|\s)(?:\/|--|-)(?<optionName>\S+)";
        private SetupCore.Interfaces.Logging.ILogger logger;

        public CommandLineParser(ILogger logger, IFileSystem fileSystem)
        {
            logger.ThrowOnNull(nameof(logger));
            fileSystem.ThrowOnNull(nameof(fileSystem));

            this.logger = logger;

            // Each short and full name must be unique, because the lookup in Parse uses
            // SingleOrDefault; a duplicate throws there, outside the per-option try, and aborts
            // parsing at once.
            AvailableOptions = new ICommandLineOption[]
            {
                new HelpCommandLineOption(),
                new ReportCommandLineOption(fileSystem),
                new ReportFileCommandLineOption(fileSystem),
                new SilentCommandLineOption(),
                new ExtractDriversCommandLineOption(fileSystem),
                new AcceptEulaCommandLineOption(),
                new OnlyAppCommandLineOption(),
                new OnlyDriverCommandLineOption(),
            };
        }

        public IEnumerable<ICommandLineOption> AvailableOptions { get; }

        public void Parse(string[] args, IConfig config)
        {
            // A queue lets GetParameters take the tokens after an option, so those values are not
            // parsed again as separate arguments.
            var queue = new Queue<string>(args);
            var exceptionList = new List<Exception>();
            while (queue.Count > 0)
            {
                var argument = queue.Dequeue();

                var match = Regex.Match(argument, OptionPattern);
                if (!match.Success)
                {
                    logger.Warn("String: " + argument + " not recognized");
                    continue;
                }

                // The captured name is lowercased, so "--Report" gives "report", and both option
                // names are lowercased before they are compared.
                var optionName = match.Groups[OptionGroup].ToString().ToLower();
                logger.Info("String: " + argument + " recognized as \"" + optionName + "\" option");

                // ShortName is null unless an option overrides it, hence the null-conditional; a
                // null name never equals the parsed text.
                var option = AvailableOptions.SingleOrDefault(o => o.ShortName?.ToLower() == optionName || o.FullName?.ToLower() == optionName);
                if (option == null)
                {
                    logger.Warn("\"" + optionName + "\" not found in known options list.");
                    continue;
                }

                logger.Info("Option: " + option.FullName);
                // An option without parameters gets an empty sequence, never null, and its
                // Validate is never called.
                var parameters = Enumerable.Empty<string>();
                try
                {
                    if (option.ParamsNumber > 0)
                    {
                        parameters = GetParameters(queue, option);
                        logger.Info("Parameters: " + string.Join(",", parameters));
                        option.Validate(parameters);
                        logger.Info("Parameters successfully validated.");
                    }

                    logger.Info("Setting config.");
                    option.SetConfig(config, parameters);
                }
                catch (Exception e)
                {
                    // A failing option does not stop the rest. Options that succeeded have already
                    // written to config even when the method throws afterwards.
                    exceptionList.Add(e);
                }
            }

            if (exceptionList.Count > 0)
            {
                throw new AggregateException("Parsing command line failed.", exceptionList);
            }
        }

        private IEnumerable<string> GetParameters(Queue<string> queue, ICommandLineOption option)
        {
            // For example, "-r" as the last argument needs 1 parameter with 0 left, so it fails
            // before anything is dequeued.
            if (option.ParamsNumber > queue.Count)
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters,
                    "Insufficient number of parameters");
            }

            var paramslist = new List<string>();
            for (var i = 0; i < option.ParamsNumber; i++)
            {
                // With "-r -s" the next token is an option, so this throws without dequeuing it,
                // and "-s" is still parsed on the next loop pass.
                if (Regex.Match(queue.Peek(), OptionPattern).Success)
                {
                    throw new CommandLineParserException(
                        InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters,
                        "Option parameter expected but another option found");
                }

                paramslist.Add(queue.Dequeue());
            }

            return paramslist;
        }
    }
}
