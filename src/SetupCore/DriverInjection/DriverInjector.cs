/*
 * Adds driver packages to the Windows RE image on each recovery partition, using the Windows
 * Storage CIM classes and DISM. Recovery partitions are picked by GPT type. Each partition is
 * given an access path at one secure directory, and its Recovery\WindowsRE\Winre.wim is mounted at
 * a second. The drivers are then added and the image committed, and the access path is removed in
 * a finally. A non-zero result from a partition method throws a SetupException, which ends the run
 * at that partition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Cim;
using SetupCore.Interfaces.Dism;
using SetupCore.Interfaces.DriverInjection;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.SystemApi;

namespace SetupCore.DriverInjection
{
    /// <summary>
    /// For each recovery partition: gives it a folder access path, mounts its Windows RE image,
    /// adds the drivers, commits and unmounts, then removes the access path.
    /// </summary>
    public class DriverInjector : IDriverInjector
    {
        private const string StorageNamespace = @"root\Microsoft\Windows\Storage";
        private const string RecoveryGptType = "{de94bba4-06d1-4d40-a16a-bfd50179d6ac}";
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly ICimHelper _cimHelper;
        private readonly Func<string, ISecureDirectory> _secureDirectoryCreator;
        private readonly IDismApi _dismApi;

        public DriverInjector(ILogger logger, IFileSystem fileSystem, ICimHelper cimHelper, Func<string, ISecureDirectory> secureDirectoryCreator, Func<string, SecureFile> secureFileCreator, IDismApi dismApi)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            _cimHelper = cimHelper;
            _secureDirectoryCreator = secureDirectoryCreator;
            _dismApi = dismApi;
        }

        public Task InjectDriverToRecoveryPartitionsAsync(IEnumerable<string> driversPaths, IProgress<int> progress)
        {
            return Task.Run(() =>
            {
                // A partition whose GptType is missing or not a string gives null and never
                // matches.
                var partitions = _cimHelper.GetInstances(StorageNamespace, "MSFT_Partition")
                    .Where(p => RecoveryGptType.Equals(p["GptType"] as string, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                _logger.Info($"Recovery partitions found: {partitions.Count}");

                for (var i = 0; i < partitions.Count; i++)
                {
                    // Both directories are disposed only after the finally has removed the access
                    // path, because the using blocks close around it.
                    using (var accessDirectory = _secureDirectoryCreator(null))
                    using (var mountDirectory = _secureDirectoryCreator(null))
                    {
                        var accessPath = new Dictionary<string, object> { { "AccessPath", accessDirectory.SecurePath } };
                        // If adding the access path fails, Check throws before the try, so no
                        // removal is attempted.
                        Check(_cimHelper.InvokeMethod(StorageNamespace, "MSFT_Partition", partitions[i], "AddAccessPath", accessPath), "AddAccessPath");
                        try
                        {
                            // With access folder A, the image is A\Recovery\WindowsRE\Winre.wim.
                            InjectToImage(_fileSystem.Path.Combine(accessDirectory.SecurePath, "Recovery", "WindowsRE", "Winre.wim"), mountDirectory.SecurePath, driversPaths);
                        }
                        finally
                        {
                            // Runs even when injection throws; if this Check also throws, its
                            // exception replaces the injection error.
                            Check(_cimHelper.InvokeMethod(StorageNamespace, "MSFT_Partition", partitions[i], "RemoveAccessPath", accessPath), "RemoveAccessPath");
                        }
                    }

                    // With 3 partitions this reports 33, 66 and 100; with none, the loop never
                    // runs and nothing is reported.
                    progress?.Report((i + 1) * 100 / partitions.Count);
                }
            });
        }

        private void InjectToImage(string imagePath, string mountPath, IEnumerable<string> driversPaths)
        {
            // Mounts image index 1 of the WIM. This call is outside the try, so a failed mount
            // skips the unmount.
            _dismApi.MountImage(imagePath, 1, mountPath);
            try
            {
                foreach (var driverPath in driversPaths)
                {
                    _logger.Info($"Adding {driverPath} to {imagePath}");
                    _dismApi.AddDriver(mountPath, driverPath);
                }
            }
            catch
            {
                // On any failure while adding drivers, the image is unmounted with its changes
                // discarded, then the error is rethrown.
                _dismApi.UnmountImage(mountPath, false);
                throw;
            }

            // Unmounts and commits the added drivers.
            _dismApi.UnmountImage(mountPath, true);
        }

        private static void Check(uint result, string method)
        {
            if (result != 0)
            {
                throw new SetupException(InternalErrorCode.SetupProcedure_DriverInjectionFailed, $"MSFT_Partition.{method} returned {result}");
            }
        }
    }
}
