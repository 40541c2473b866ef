/*
 * Exception for failures while building dependencies, carrying an InternalErrorCode like its
 * SetupException base. Its constructors only pass their arguments through; the protected one is
 * the form used when the exception is deserialized.
 */
namespace SetupLanbero.DependencyInjection
{
	using System;
	using System.Runtime.Serialization;

	using SetupCore;
	using SetupCore.Interfaces;

	public class DependencyCreationException : SetupException
	{
		public DependencyCreationException(InternalErrorCode internalErrorCode, string message)
			: base(internalErrorCode, message)
		{
		}

		public DependencyCreationException(
			InternalErrorCode internalErrorCode,
			string message,
			Exception innerException)
				: base(internalErrorCode, message, innerException)
		{
		}

		protected DependencyCreationException(
			SerializationInfo info,
			StreamingContext context)
				: base(info, context)
		{
		}
	}
}
