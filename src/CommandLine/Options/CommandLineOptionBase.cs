/*
 * Supplies defaults for ICommandLineOption. Subclasses must give a full name, a description and
 * SetConfig. Unless overridden, an option takes no parameters, has no short name and is not
 * Public.
 */
using System.Collections.Generic;
using System.Linq;
using SetupLanbero.Interfaces.Config;

namespace SetupLanbero.CommandLine.Options
{
    public abstract class CommandLineOptionBase : ICommandLineOption
    {
        public abstract string Description { get; }

        public abstract string FullName { get; }

        public virtual IEnumerable<string> ParamsNames => Enumerable.Empty<string>();

        public virtual int ParamsNumber => 0;

        public virtual bool Public => false;

        public virtual string ShortName => null;

        public abstract void SetConfig(IConfig config, IEnumerable<string> parameters);

        /// <summary>
        /// An empty body accepts any parameters, so an option that takes parameters gets no checks
        /// unless it overrides this.
        /// </summary>
        public virtual void Validate(IEnumerable<string> parameters)
        {

        }
    }
}
