/*
 * Turns internal error codes and exceptions into localized text and sorts codes into warnings and
 * fatal errors. Messages come from attributes on each code: a ResourceKeyAttribute names a public
 * static property of Resources, read by reflection. ERROR_GENERIC is returned for a missing
 * attribute, a missing property, a null or non-string value, and any exception other than
 * SetupException. Codes with WarningAttribute are warnings, and only those whose attribute has
 * HasUserMessage reach the user. Every other code counts as fatal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SetupCore;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Extensions;
using SetupCore.Resources;
using SetupLanbero.Interfaces;
using Localization.Languages;
using SetupLanbero.Utils;

namespace SetupLanbero
{
    public class ErrorCodesHandler : IErrorCodesHandler 
    {
        public string GetUserFriendlyMessage(Exception exception)
        {
			if (exception is SetupException setupException)
			{
                return this.GetMessage(setupException);
            }

            return Resources.ERROR_GENERIC;
        }

        public string GetUserFriendlyMessage(InternalErrorCode code)
        {
            return this.GetMessage(code);
        }

        /// <summary>
        /// GetAttribute always finds a WarningAttribute here because GetWarningCodesForUser yields
        /// only codes that carry one; ToList evaluates the keys immediately.
        /// </summary>
        public IEnumerable<string> GetFilteredWarningsDataTemplates(IEnumerable<InternalErrorCode> warnings) => this.GetWarningCodesForUser(warnings).Select(x => x.GetAttribute<WarningAttribute>().ResourceKey)
			.ToList();

		public IEnumerable<InternalErrorCode> GetWarningCodesForUser(IEnumerable<InternalErrorCode> errors)
        {
            return errors.Where(code => code.HasAttribute<WarningAttribute>() && code.GetAttribute<WarningAttribute>().HasUserMessage);
        }

        private string GetMessage(InternalErrorCode code)
        {
            var message = Resources.ERROR_GENERIC;

            var resAttribute = code.GetAttribute<ResourceKeyAttribute>();

            if (resAttribute.IsNotNull())
            {
                var key = resAttribute.ResourceKey;
                // The lookup is by exact property name, so a key with no matching public static
                // property of Resources leaves the generic message.
                var prop = typeof(Resources).GetProperty(key, BindingFlags.Static | BindingFlags.Public);

                if (prop.IsNotNull())
                {
                    message = prop.GetValue(null, null) as string ?? message;
                }
            }

            return message;
        }

        private string GetMessage(SetupException exception)
        {
            return this.GetMessage(exception.InternalErrorCode);
        }

        public IEnumerable<InternalErrorCode> GetFatalErrors(IEnumerable<InternalErrorCode> errors)
        {
			var warnings = errors.Where(x => x.HasAttribute<WarningAttribute>());

			// The warnings query is deferred and re-evaluated for each code tested; ToList fixes
			// the result at call time.
			return errors.Where(code => !warnings.Contains(code)).ToList();
        }
    }
}
