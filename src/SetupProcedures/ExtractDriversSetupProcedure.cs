/*
 * Copies the NVMe driver files and the app package out of the repositories into a folder tree
 * under DestinationRootDirectory. RunSetup builds the driver and Appx root paths, extracts the
 * driver bundle, then copies the app package, and returns success. Any failure surfaces as an
 * exception rather than as a failed result.
 */
namespace SetupLanbero.SetupProcedures
{
    using System.Threading.Tasks;
    using Interfaces.Repositories;
    using Interfaces.SetupProcedures;
    using SetupCore.Interfaces.Logging;
    using SetupCore.Interfaces.SystemApi;
    using System.Collections.Generic;
    using SetupCore.Interfaces.Inf;
    using System;
    using SetupCore;

    /// <summary>
    /// Extract drivers.
    /// </summary>
    public class ExtractDriversSetupProcedure : IExtractDriversSetupProcedure
    {
        private readonly ILogger _logger;

        private readonly IInfRepository _infRepository;

        private readonly IDriverRepository _driverRepository;

        private readonly IAppRepository _appRepository;

        private readonly IFileSystem _fileSystem;

        public ExtractDriversSetupProcedure(ILogger logger, IInfRepository infRepository, IDriverRepository driverRepository, IAppRepository appRepository, IFileSystem fileSystem)
        {
            _logger = logger;

            _infRepository = infRepository;

            _driverRepository = driverRepository;

            _appRepository = appRepository;

            _fileSystem = fileSystem;
        }

        /// <inheritdoc/>
        public string DestinationRootDirectory { get; set; }

        /// <inheritdoc/>
        public bool WillInstallUi { get; set; }

        /// <inheritdoc/>
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            // DestinationRootDirectory must be set before RunSetup, because Path.Combine throws on
            // a null path.
            var driverRootDirectory = System.IO.Path.Combine(DestinationRootDirectory, "production\\Windows10-x64");
            var appRootDirectory = System.IO.Path.Combine(DestinationRootDirectory, "production\\Appx");

            ExtractBundle(_driverRepository.Drivers, _infRepository.NvmeMpDocument, driverRootDirectory, "SolidNvm");
            
            ExtractAppFiles(_appRepository.AppPackage, appRootDirectory);

            return new SetupResult(true, false);
        }

        /// <summary>
        /// Extracts driver bundle on root path based on own driver structure.
        /// </summary>
        private void ExtractBundle(IDriverPackage bundle, IInfDocument infDoc, string osRootPath, string drvFolderName)
        {
            // The bundle must already be extracted. Otherwise a SetupException with
            // Setup_DriverNotExtracted stops the whole extraction before anything is copied.
            if (!bundle.IsExtracted)
            {
                throw new SetupCore.SetupException(SetupCore.Interfaces.InternalErrorCode.Setup_DriverNotExtracted, $"Driver {bundle.Name} not extracted.");
            }

            var filesToCopy = new List<string>(infDoc.DriverFiles);
            filesToCopy.Add(infDoc.CatFile);
            filesToCopy.Add(infDoc.Path);

            // A missing build number becomes 0. Example: root C:\Out and build 12345 give
            // C:\Out\production\Windows10-x64\12345\Drivers\SolidNvm.
            var minOsBuild = infDoc.TargetOsVersion.BuildNumber ?? 0;

            var destinationPath = System.IO.Path.Combine(osRootPath, $"{minOsBuild}", "Drivers", drvFolderName);

            _fileSystem.Directory.CreateDirectory(destinationPath);

            _logger.Info($"Copying driver files from bundle {bundle.Name} to {destinationPath}");

            // Files are flattened into one folder by file name, so when two sources share a name,
            // the last one copied is kept. Copy also overwrites files already present.
            foreach (var driverFile in filesToCopy)
            {
                var fileName = _fileSystem.Path.GetFileName(driverFile);
                _fileSystem.File.Copy(driverFile, _fileSystem.Path.Combine(destinationPath, fileName), true);
            }
        }

        private void ExtractAppFiles(IAppPackage appPackage, string appRootPath)
        {
            // The target keeps the package's file name. The directory is created only when
            // missing, and an existing copy is overwritten.
            var appDestPackagePath = System.IO.Path.Combine(appRootPath, _fileSystem.Path.GetFileName(_appRepository.AppPackage.Path));

            if (!_fileSystem.Directory.Exists(appRootPath))
            {
                _fileSystem.Directory.CreateDirectory(appRootPath);
            }

            _fileSystem.File.Copy(_appRepository.AppPackage.Path, appDestPackagePath, true);
        }
    }
}
