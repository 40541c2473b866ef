/*
 * Writes the embedded driver zip into the secure directory, removes any earlier unpacked folder,
 * unzips the bundle next to the zip, and records the folder on the shared static package. Drivers
 * returns that package whether or not LoadBundles has run, so users of Path need to check
 * IsExtracted first.
 */
using SetupCore.Interfaces;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Interfaces.EmbeddedResource;
using SetupLanbero.Interfaces.Repositories;
using SetupLanbero.Models;

namespace SetupCore.Driver
{
    /// <summary>
    /// Unpacks the embedded driver bundle into the setup data folder.
    /// </summary>
    public class DriverRepository : IDriverRepository
    {
        /// <summary>
        /// Static, as in AppRepository: a bundle loaded through one instance is seen by all.
        /// </summary>
        private static readonly DriverPackage _drivers = new DriverPackage("SolidNvm", "SolidNvm.zip", EmbeddedResource.SolidNvmDriver);
        private readonly ILogger _logger;
        private readonly IEmbeddedResourceExtractor _embeddedResourceExtractor;
        private readonly IFileSystem _fileSystem;

        public DriverRepository(ILogger logger, IEmbeddedResourceExtractor embeddedResourceExtractor, IFileSystem fileSystem)
        {
            _logger = logger;
            _embeddedResourceExtractor = embeddedResourceExtractor;
            _fileSystem = fileSystem;

            _logger.ThrowOnNull(nameof(_logger));
            _embeddedResourceExtractor.ThrowOnNull(nameof(_embeddedResourceExtractor));
            _fileSystem.ThrowOnNull(nameof(_fileSystem));
        }

        public IDriverPackage Drivers => _drivers;

        public void LoadBundles(ISecureDirectory secureDirectory)
        {
            secureDirectory.ThrowOnNull(nameof(secureDirectory));

            _logger.Info("Extracting " + _drivers.Name + " files.");
            // With SecurePath C:\S, the zip goes to C:\S\SolidNvm.zip and the bundle to
            // C:\S\SolidNvm.
            var zipPath = _fileSystem.Path.Combine(secureDirectory.SecurePath, _drivers.ZipFileName);
            var bundlePath = _fileSystem.Path.Combine(secureDirectory.SecurePath, _drivers.Name);
            // Cleared first, so a reload that fails leaves the package marked as not extracted.
            _drivers.IsExtracted = false;
            // This call is outside the try, so a failure writing the zip surfaces as whatever the
            // extractor throws, not as DriverExtractFailed.
            _embeddedResourceExtractor.ExtractToFile(_drivers.EmbeddedResource, zipPath);
            try
            {
                if (_fileSystem.Directory.Exists(bundlePath))
                {
                    // Recursive delete, so no files from an earlier extraction are mixed with the
                    // new ones.
                    _fileSystem.Directory.Delete(bundlePath, true);
                }

                _fileSystem.File.ExtractFromZip(zipPath, bundlePath);
            }
            catch (System.Exception e)
            {
                throw new SetupException(InternalErrorCode.DriverRepository_DriverExtractFailed, $"Extracting file {zipPath} to {bundlePath} failed", e);
            }

            // Reached only after the unzip succeeds.
            _drivers.Path = bundlePath;
            _drivers.IsExtracted = true;
        }
    }
}
