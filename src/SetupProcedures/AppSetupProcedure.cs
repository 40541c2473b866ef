/*
 * Installs the app package and gathers every error code into one result. RunSetup reports a
 * progress of 15 and hands off to RunAppSetup. RunAppSetup removes older installs by package
 * family name, installs from the package path, and provisions the package for all users only if
 * the install gave no errors. The success flag it returns stays true and the reboot flag stays
 * false, so failure shows only through the error codes.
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
    public class AppSetupProcedure : ISetupProcedure
    {
        private IAppRepository _appRepository;
        private IBaseSetupProcedureMethods _baseMethods;

        public AppSetupProcedure(
            IAppRepository appRepository,
            IBaseSetupProcedureMethods baseMethods)
        {
            _appRepository = appRepository;
            _baseMethods = baseMethods;
        }

        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            var errors = new List<InternalErrorCode>();
            // The null-conditional call lets callers pass a null progress.
            progress?.Report(15);

            var appInstallResult = await RunAppSetup();
            errors.AddRange(appInstallResult.Errors);

            return new SetupResult(appInstallResult.IsSuccessful, false, errors.ToArray());
        }

        protected async Task<ISetupResult> RunAppSetup()
        {
            var isSuccessful = true;
            var needReboot = false;
            var combinedArrayErrors = new List<InternalErrorCode>();
            var appInstallerPath = _appRepository.AppPackage.Path;

            // The uninstall errors are kept but not checked, so the install runs whatever the
            // uninstall reports.
            var uninstallResult = await _baseMethods.UninstallOldApps(_appRepository.AppPackage.PackageFamilyName);

            var installResult = await _baseMethods.InstallApp(appInstallerPath);
            // Provisioning depends only on the install's errors, not on the uninstall's.
            if (!installResult.Errors.Any())
            {
                var provisionResult = await _baseMethods.ProvisionPackageForAllUsers(
                    _appRepository.AppPackage.PackageName,
                    new Version(_appRepository.AppPackage.AppVersion));
                combinedArrayErrors.AddRange(provisionResult.Errors);
            }

            // The errors end up ordered as provisioning, then uninstall, then install.
            combinedArrayErrors.AddRange(uninstallResult.Errors);
            combinedArrayErrors.AddRange(installResult.Errors);

            return new SetupResult(isSuccessful, needReboot, combinedArrayErrors.ToArray());
        }
    }
}
