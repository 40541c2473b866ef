/*
 * Installs redistributables by passing the app package's redist path to the shared
 * TryInstallRedist method. RunSetup reports progress 15 before the install and 95 after it. Unlike
 * the app procedure, it calls progress without a null check, so a null progress throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using SetupLanbero.Interfaces.Repositories;
using SetupLanbero.Interfaces.SetupProcedures;
using SetupCore.Interfaces;

namespace SetupLanbero.SetupProcedures
{
    public class RedistributablesSetupProcedure : ISetupProcedure
    {
        private IAppRepository _appRepository;
        private IBaseSetupProcedureMethods _baseMethods;

        public RedistributablesSetupProcedure(
            IAppRepository appRepository,
            IBaseSetupProcedureMethods baseMethods)
        {
            _appRepository = appRepository;
            _baseMethods = baseMethods;
        }

        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            var errors = new List<InternalErrorCode>();
            progress.Report(15);

            var redistInstallResult = await RunRedistSetup();
            errors.AddRange(redistInstallResult.Errors);

            progress.Report(95);

            // The reboot flag from the redist result is dropped, and false is always returned.
            return new SetupResult(redistInstallResult.IsSuccessful, false, errors.ToArray());
        }

        protected async Task<ISetupResult> RunRedistSetup()
        {
            // The shared method's result is passed through unchanged.
            return await _baseMethods.TryInstallRedist(_appRepository.AppPackage.RedistPath);
        }
    }
}
