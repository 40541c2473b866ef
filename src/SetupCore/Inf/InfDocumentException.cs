/*
 * Exception type for INFs that can't be parsed; the constructors only forward to SetupException.
 */
using System;
using SetupCore.Interfaces;

namespace SetupCore.Inf
{
    public class InfDocumentException : SetupException
    {
        public InfDocumentException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        public InfDocumentException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }
    }
}
