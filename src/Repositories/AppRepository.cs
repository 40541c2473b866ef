/*
 * Unpacks the embedded UI component bundle into a secure directory and fills in its package
 * record. LoadBundles writes the zip resource to a file, removes any previously unpacked folder
 * and unzips it. It then takes the first top-level .msix file and derives a redistributable path
 * beside it. Finally it sets the fixed family and package names and reads the version from the
 * package manifest. The package record is static, so all instances share and update one object.
 */
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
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
    public class AppRepository : IAppRepository
    {
        /// <summary>
        /// Because this is static, every repository returns the same package object, and each
        /// LoadBundles call overwrites its fields.
        /// </summary>
        private static IAppPackage _appPackage = new AppPackage("UiComponent", "UiComponent.zip", EmbeddedResource.UiComponent);
        private static string dependenciesDirectory = @"Dependencies\x64";
        //package family name is part of package full name that not includes version or architecture
        private static string packageFamilyName = "LanberoSynergyToolkit-ebd5-4308-9506-217a18cf4f18_dkgj4y03k034e";
        private static string packageName = "LanberoSynergyToolkit-ebd5-4308-9506-217a18cf4f18";
        private readonly ILogger _logger;
        private readonly IEmbeddedResourceExtractor _embeddedResourceExtractor;
        private readonly IFileSystem _fileSystemApi;

        public AppRepository(ILogger logger, IEmbeddedResourceExtractor embeddedResourceExtractor, IFileSystem fileSystemApi)
        {
            _logger = logger;
            _embeddedResourceExtractor = embeddedResourceExtractor;
            _fileSystemApi = fileSystemApi;

            // The null checks run on the fields just after assignment, so a null argument is still
            // rejected before anything uses it.
            _logger.ThrowOnNull(nameof(_logger));
            _embeddedResourceExtractor.ThrowOnNull(nameof(_embeddedResourceExtractor));
            _fileSystemApi.ThrowOnNull(nameof(_fileSystemApi));
        }

        public IAppPackage AppPackage => _appPackage;

        public void LoadBundles(ISecureDirectory secureDirectory)
        {
            ExtractAppPackage(_appPackage, secureDirectory);
        }

        private void ExtractAppPackage(IAppPackage appPackage, ISecureDirectory secureDir)
        {
            appPackage.ThrowOnNull();
            secureDir.ThrowOnNull();

            string secureDirPath = secureDir.SecurePath;

            _logger.Info("Extracting " + appPackage.Name + " files.");
            var packageZipPath = _fileSystemApi.Path.Combine(secureDirPath, appPackage.ZipFileName);
            // The zip is created with CreateNew, so a zip left at this path by an earlier run
            // makes extraction fail; only the unpacked folder is cleared below.
            _embeddedResourceExtractor.ExtractToFile(appPackage.EmbeddedResource, packageZipPath);

            var packageDirPath = _fileSystemApi.Path.Combine(secureDirPath, appPackage.Name);
            // Delete and unzip failures are wrapped in a SetupException with the error code shown.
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
                throw new SetupException(InternalErrorCode.DriverRepository_DriverExtractFailed, $"Extracting file {packageZipPath} to {packageDirPath} failed", e);
            }

            // Only top-level files are searched, and the extension compare is case-sensitive. If
            // there is no match, First throws InvalidOperationException, which is not wrapped.
            appPackage.Path = _fileSystemApi.Directory.GetFiles(packageDirPath).Where(x => _fileSystemApi.Path.GetExtension(x) == ".msix").First();
            var enclosingFolder = _fileSystemApi.Path.GetDirectoryName(appPackage.Path);
            // For "...\UiComponent\App.msix" this gives
            // "...\UiComponent\Redistributables\vc_redist.x64.exe"; the file's existence is not
            // checked.
            appPackage.RedistPath = _fileSystemApi.Path.Combine(enclosingFolder, "Redistributables", "vc_redist.x64.exe");
            appPackage.PackageFamilyName = packageFamilyName;
            appPackage.PackageName = packageName;
            appPackage.AppVersion = GetAppVersion(appPackage);
        }

        /// <summary>
        /// Opens the .msix read-only as an OPC package and reads its AppxManifest.xml part. Every
        /// element is scanned, so the last Identity element's Version wins. The result is an empty
        /// string if none is found, or null if Identity lacks the attribute.
        /// </summary>
        private string GetAppVersion(IAppPackage appPackage)
        {
            var version = string.Empty;
            using (Package package = Package.Open(appPackage.Path, FileMode.Open, FileAccess.Read))
            {
                var manifestUri = new System.Uri(@"/AppxManifest.xml", System.UriKind.Relative);

                var manifestPart = package.GetPart(manifestUri);
                var manifestStream = manifestPart.GetStream();
                using (var manifestReader = XmlReader.Create(manifestStream))
                {
                    // MoveToContent stops on the root element, and the first Read moves past it,
                    // so only elements below the root are tested.
                    manifestReader.MoveToContent();
                    while (manifestReader.Read())
                    {
                        if (manifestReader.NodeType == XmlNodeType.Element && manifestReader.Name == "Identity")
                        {
                            version = manifestReader.GetAttribute("Version");
                        }
                    }
                }
            }

            return version;
        }




    }
}
