/*
 * Exception derived from SetupException that carries an InternalErrorCode and message, with every
 * constructor forwarding its arguments unchanged to the base.
 */
using SetupCore;
using SetupCore.Interfaces;
using System;
using System.Runtime.Serialization;


namespace SetupLanbero.DependencyInjection
{
	public class DependencyCreationException : SetupException
	{
		public DependencyCreationException(InternalErrorCode internalErrorCode, string message) : base(internalErrorCode, message)
		{
		}

		/// <summary>
		/// Also passes the causing exception to the base constructor.
		/// </summary>
		public DependencyCreationException(InternalErrorCode internalErrorCode, string message, Exception innerException) : base(internalErrorCode, message, innerException)
		{
		}

		/// <summary>
		/// Serialization constructor that rebuilds the exception from SerializationInfo during
		/// deserialization.
		/// </summary>
		protected DependencyCreationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
