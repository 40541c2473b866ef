/*
 * Contract for one command-line switch: the names it matches, how many parameters it takes and
 * what they are called, its help text, a check of those parameters, and how it writes them into
 * the config.
 */
using System.Collections.Generic;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    public interface ICommandLineOption
    {
        string Description { get; }

        string FullName { get; }

        IEnumerable<string> ParamsNames { get; }

        int ParamsNumber { get; }

        /// <summary>
        /// Whether the help lists the option.
        /// </summary>
        bool Public { get; }

        string ShortName { get; }

        void SetConfig(IConfig config, IEnumerable<string> parameters);

        void Validate(IEnumerable<string> parameters);
    }
}
