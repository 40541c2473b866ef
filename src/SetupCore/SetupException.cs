/*
 * Exception that carries an InternalErrorCode besides its message, so a caller can pick the
 * resource string to show. The code also survives serialization: GetObjectData writes it as an int
 * and the protected constructor reads it back.
 */
using System;
using System.Runtime.Serialization;
using SetupCore.Interfaces;

namespace SetupCore
{
    /// <summary>
    /// Setup failure carrying the internal error code it maps to.
    /// </summary>
    [Serializable]
    public class SetupException : Exception
    {
        public SetupException(InternalErrorCode internalErrorCode, string message)
            : base(message)
        {
            InternalErrorCode = internalErrorCode;
        }

        public SetupException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            InternalErrorCode = internalErrorCode;
        }

        /// <summary>
        /// Runs on deserialization; the base call restores message and inner exception before the
        /// code is read.
        /// </summary>
        protected SetupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the int under the same name GetObjectData wrote; a missing entry makes
            // GetInt32 throw.
            InternalErrorCode = (InternalErrorCode)info.GetInt32(nameof(InternalErrorCode));
        }

        public InternalErrorCode InternalErrorCode { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored as the enum's int value, so it must be read back with GetInt32 as above.
            info.AddValue(nameof(InternalErrorCode), (int)InternalErrorCode);
        }
    }
}
