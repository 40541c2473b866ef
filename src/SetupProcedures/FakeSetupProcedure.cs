/*
 * Simulates a setup run for UI testing. It reports progress from 0 to 99 in 100 ms steps, so a
 * full run takes about ten seconds, then returns a failed result carrying two error codes.
 */
namespace SetupLanbero.SetupProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Interfaces.SetupProcedures;

    /// <summary>
    /// Fake implementation of setup procedure.
    /// </summary>
    public class FakeSetupProcedure : ISetupProcedure
    {
        public bool WillInstallUi { get; set; } = false;

        private const int _progressDelayMs = 100;
        private int _progress;

        /// <inheritdoc/>
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            _progress = 0;
            // The delay constant doubles as the step count, so the loop ends once _progress
            // reaches 100.
            while (_progress != _progressDelayMs)
            {
                progress.Report(_progress);
                await Task.Delay(FakeSetupProcedure._progressDelayMs);

                _progress += 1;

                // Keyboard toggle states drive the failure paths. With E toggled, an
                // AggregateException of two SetupExceptions is thrown; with A toggled, a plain
                // Exception is thrown. E is checked first.
                if (Keyboard.IsKeyToggled(Key.E))
                {
                    var exceptions = new List<Exception>
                    {
                        new SetupCore.SetupException(SetupCore.Interfaces.InternalErrorCode.Unknown, "Known error during installation."),
                        new SetupCore.SetupException(SetupCore.Interfaces.InternalErrorCode.Unknown, "Second known error during installation.")
                    };

                    throw new AggregateException("Setup procedure failed.", exceptions);
                }

                if (Keyboard.IsKeyToggled(Key.A))
                {
                    throw new Exception("Unknown Error");
                }
            }

            return new SetupResult(
                false,
                false,
                SetupCore.Interfaces.InternalErrorCode.SetupProcedure_DriverInjectionFailed,
                SetupCore.Interfaces.InternalErrorCode.UefiManager_SetPrivilegeFailed);
        }
    }
}
