/*
 * Runs a list of setup procedures in order and merges their results. The merged result succeeds
 * only if every procedure that ran succeeded, needs a reboot if any of them does, and concatenates
 * all their error codes. Progress from 10 to 100 is divided into equal slices, one per procedure.
 */
namespace SetupLanbero.SetupProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using SetupCore.Interfaces.Extensions;
    using Interfaces.SetupProcedures;
    using SetupCore;
    using SetupCore.Interfaces;

    /// <summary>
    /// Full setup procedure.
    /// </summary>
    public class FullSetupProcedure : ISetupProcedure
    {
        public FullSetupProcedure(params ISetupProcedure[] setupProcedures)
        {
            _setupProcedures = setupProcedures;
        }

        private ISetupProcedure[] _setupProcedures;

        /// <inheritdoc/>
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            ICumulatedProgress cumulatedProgress = progress.IsNotNull()
                ? new CumulatedProgress(i => progress.Report(i))
                : new CumulatedProgress(i => { });
            cumulatedProgress.Report(5);

            var success = true;
            var needReboot = false;
            cumulatedProgress.Report(10);
            const int FINAL_PROGRESS = 90;
            var setupProcedureBegin = 10;
            // This is integer division: with 4 procedures each gets 22, giving slices 10-32,
            // 32-54, 54-76 and 76-98, and the final Report(100) closes the gap. An empty array
            // would divide by zero.
            var progressSpace = FINAL_PROGRESS / _setupProcedures.Length;

            var toolkitInstallSuccess = false;

            List<SetupCore.Interfaces.InternalErrorCode> internalErrorCodes = new List<SetupCore.Interfaces.InternalErrorCode>();
            foreach (var setupProcedure in _setupProcedures)
            {
                var maxProgressValue = setupProcedureBegin + progressSpace;

                // if current procedure is RedistributablesSetupProcedure and toolkit installation has failed, skip RedistributablesSetupProcedure
                if (setupProcedure.ToString().Equals("SetupLanbero.SetupProcedures.RedistributablesSetupProcedure") && !toolkitInstallSuccess)
                {
                    continue;
                }
                
                var setupResult = await setupProcedure.RunSetup(cumulatedProgress.Get(setupProcedureBegin, maxProgressValue));
                success &= setupResult.IsSuccessful;

                // check whether toolkit installation failed
                if (setupProcedure.ToString().Equals("SetupLanbero.SetupProcedures.AppSetupProcedure"))
                {
                    toolkitInstallSuccess = !setupResult.Errors.Any(x => x.Equals(SetupCore.Interfaces.InternalErrorCode.Ui_InstallationFailed));
                }

                needReboot |= setupResult.NeedReboot;
                internalErrorCodes.AddRange(setupResult.Errors);

                setupProcedureBegin = maxProgressValue;
            }

            cumulatedProgress.Report(100);

            return new SetupResult(success, needReboot, internalErrorCodes.ToArray());
        }
    }
}
