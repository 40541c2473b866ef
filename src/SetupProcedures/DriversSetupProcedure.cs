/*
 * Installs the NVMe driver described by the INF repository through the shared base methods, turns
 * the outcome into one setup result and forwards progress to the caller.
 */
namespace SetupLanbero.SetupProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Interfaces.Repositories;
    using Interfaces.SetupProcedures;
    using SetupCore;
    using SetupCore.Interfaces;
    using SetupCore.Interfaces.Extensions;

    /// <summary>
    /// Installs drivers on system.
    /// </summary>
    public class DriversSetupProcedure : ISetupProcedure
    {
        public DriversSetupProcedure(IInfRepository infRepository, IBaseSetupProcedureMethods baseMethods)
        {
            _infRepository = infRepository;
            _baseMethods = baseMethods;
        }

        private IInfRepository _infRepository;
        private IBaseSetupProcedureMethods _baseMethods;

        /// <inheritdoc/>
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            // A null progress is replaced with a no-op sink, so the reports below need no null
            // checks. Only the final report of 100 goes to the raw progress.
            ICumulatedProgress cumulatedProgress = progress.IsNotNull()
                ? new CumulatedProgress(i => progress.Report(i))
                : new CumulatedProgress(i => { });

            var needReboot = false;
            var errors = new List<InternalErrorCode>();

            var nvmeInfDocument = _infRepository.NvmeMpDocument;

            cumulatedProgress.Report(45);
            // The last argument is forceOnDevice, which is always true here. A failed result is
            // returned unchanged and keeps its error code.
            var nvmeResult = await _baseMethods.TryInstallDriver(nvmeInfDocument, cumulatedProgress, true);
            cumulatedProgress.Report(75);

            // If NVMe driver installation does not succeed, its result is returned.
            if (!nvmeResult.IsSuccessful)
            {
                return nvmeResult;
            }

            cumulatedProgress.Report(85);
            // A successful install may still require a reboot, and that flag is carried into the
            // returned result.
            needReboot |= nvmeResult.NeedReboot;
            
            progress?.Report(100);

            return new SetupResult(true, needReboot, errors.ToArray());
        }
    }
}
