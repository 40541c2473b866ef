/*
 * Exception type for command-line parsing failures; both constructors pass the InternalErrorCode,
 * the message and, optionally, the inner exception straight to SetupException.
 */
using System;
using SetupCore;
using SetupCore.Interfaces;

namespace SetupLanbero.CommandLine
{
    public class CommandLineParserException : SetupException
    {
        public CommandLineParserException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        public CommandLineParserException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }
    }
}
