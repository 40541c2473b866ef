/*
 * Exception type for failures while extracting embedded payloads; the constructors only forward an
 * InternalErrorCode, a message and an optional inner exception to SetupException.
 */
using System;
using SetupCore;
using SetupCore.Interfaces;

namespace SetupLanbero.EmbeddedResources
{
    public class EmbeddedResourceExtractorException : SetupException
    {
        public EmbeddedResourceExtractorException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        public EmbeddedResourceExtractorException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }
    }
}
