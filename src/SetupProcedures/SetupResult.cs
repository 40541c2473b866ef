/*
 * Result of a setup step with read-only success, reboot and error-code properties. Success and
 * errors are independent, so a successful result may still carry codes, and a call without codes
 * yields an empty Errors.
 */
namespace SetupLanbero.SetupProcedures
{
    using System.Collections.Generic;
    using Interfaces.SetupProcedures;
    using SetupCore.Interfaces;
    using SetupCore.Interfaces.Inf;

    /// <summary>
    /// Installation result.
    /// </summary>
    public class SetupResult : ISetupResult
    {
        public SetupResult(bool isSuccessful, bool needReboot, params SetupCore.Interfaces.InternalErrorCode[] errors)
        {
            IsSuccessful = isSuccessful;
            NeedReboot = needReboot;
            Errors = errors;
        }

        /// <inheritdoc/>
        public bool IsSuccessful { get; }

        /// <inheritdoc/>
        public bool NeedReboot { get; }

        public IEnumerable<SetupCore.Interfaces.InternalErrorCode> Errors { get; }
    }
}
