/*
 * Unpacks the embedded client app bundle into a secure directory, following the same steps as the
 * UI package. The zip is written out, any earlier unpacked folder is deleted and the zip is
 * unzipped. Then the path of the first top-level .exe and a target path under the user's local
 * application data are recorded. The package record is static and shared by all instances.
 */
using System.IO;
using System.IO.Packaging;
using System.Linq;
using SetupCore;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Interfaces.EmbeddedResource;
using SetupLanbero.Interfaces.Repositories;
using SetupLanbero.Models;

namespace SetupLanbero.Repositories
{
    public class ClientAppRepository : IClientAppRepository
    {
        /// <summary>
        /// Static, so every repository hands out and updates the same package object.
        /// </summary>
        private static IClientAppPackage _clientAppPackage = new ClientAppPackage("ClientApp", "ClientApp.zip", EmbeddedResource.ClientApp);
        private readonly ILogger _logger;
        private readonly IEmbeddedResourceExtractor _embeddedResourceExtractor;
        private readonly IFileSystem _fileSystemApi;

        public ClientAppRepository(ILogger logger, IEmbeddedResourceExtractor embeddedResourceExtractor, IFileSystem fileSystemApi)
        {
            _logger = logger;
            _embeddedResourceExtractor = embeddedResourceExtractor;
            _fileSystemApi = fileSystemApi;

            _logger.ThrowOnNull(nameof(_logger));
            _embeddedResourceExtractor.ThrowOnNull(nameof(_embeddedResourceExtractor));
            _fileSystemApi.ThrowOnNull(nameof(_fileSystemApi));
        }

        public IClientAppPackage ClientAppPackage => _clientAppPackage;

        public void LoadBundles(ISecureDirectory secureDirectory)
        {
            ExtractClientAppPackage(_clientAppPackage, secureDirectory);
        }



        private void ExtractClientAppPackage(IClientAppPackage clientAppPackage, ISecureDirectory secureDir)
        {
            clientAppPackage.ThrowOnNull();
            secureDir.ThrowOnNull();

            string secureDirPath = secureDir.SecurePath;

            _logger.Info("Extracting " + clientAppPackage.Name + " files.");
            var packageZipPath = _fileSystemApi.Path.Combine(secureDirPath, clientAppPackage.ZipFileName);
            _embeddedResourceExtractor.ExtractToFile(clientAppPackage.EmbeddedResource, packageZipPath);

            var packageDirPath = _fileSystemApi.Path.Combine(secureDirPath, clientAppPackage.Name);
            try
            {
                if (_fileSystemApi.Directory.Exists(packageDirPath))
                {
                    _fileSystemApi.Directory.Delete(packageDirPath, true);
                }

                _fileSystemApi.File.ExtractFromZip(packageZipPath, packageDirPath);
            }
            catch (System.Exception e)
            {
                // Delete and unzip failures are wrapped with the client-app extraction code; a zip
                // already at the target path fails earlier, because the extractor creates it with
                // CreateNew.
                throw new SetupException(InternalErrorCode.ClientAppInstaller_ExtractFailed, $"Extracting file {packageZipPath} to {packageDirPath} failed", e);
            }

            // This is resolved for the current user on each load.
            var appDataFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            // The extension compare is case-sensitive. If several .exe files sit at the top level,
            // the one chosen depends on the listing order. If none is there, First throws,
            // unwrapped.
            var clientAppPath = _fileSystemApi.Directory.GetFiles(packageDirPath).Where(x => _fileSystemApi.Path.GetExtension(x) == ".exe").First();

            // Only the path is built here, e.g. "...\AppData\Local\LanberoTelemetry\Client.exe";
            // nothing is copied.
            var clientAppTempPath = _fileSystemApi.Path.Combine(appDataFolderPath, "LanberoTelemetry", _fileSystemApi.Path.GetFileName(clientAppPath));

            // Both paths are set only after every step succeeds, so a failed load leaves the
            // values from any earlier load.
            clientAppPackage.ClientAppPath = clientAppPath;
            clientAppPackage.ClientAppTempPath = clientAppTempPath;
        }

    }
}
