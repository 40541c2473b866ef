/*
 * Parses the NVMe driver's INF file from a driver package that has already been extracted. Load
 * takes the driver repository and requires its Drivers package to be extracted. It then checks
 * that solidnvm.inf exists in the package folder and hands that path to the INF parser. The parsed
 * document is stored in a static field exposed as NvmeMpDocument.
 */
using SetupCore;
using SetupCore.Inf;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Extensions;
using SetupCore.Interfaces.Inf;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Interfaces.Repositories;
using System.IO;

namespace SetupLanbero.Repositories
{
    public class InfRepository : IInfRepository
    {
        private readonly string _nvmeDriverInfFileName = "solidnvm.inf";
        /// <summary>
        /// Static and reset in the constructor, so creating any new InfRepository clears the
        /// document seen through every instance until Load runs again.
        /// </summary>
        private static IInfDocument _nvmeMpDocument = null;
        private readonly IFileSystem _fileSystem;
        private readonly IInfParser _parser;

        public InfRepository(IInfParser infParser, IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            _parser = infParser;
            _nvmeMpDocument = null;


            _fileSystem.ThrowOnNull(nameof(_fileSystem));
            _parser.ThrowOnNull(nameof(_parser));
        }

        public IInfDocument NvmeMpDocument => _nvmeMpDocument;

        public void Load(IDriverRepository driverBundles)
        {
            _nvmeMpDocument = Load(_nvmeDriverInfFileName, driverBundles.Drivers);
        }

        private IInfDocument Load(string infName, IDriverPackage driverBundle)
        {
            // A bundle that was never loaded counts as not extracted.
            if (driverBundle.IsNull() || !driverBundle.IsExtracted)
            {
                throw new SetupException(InternalErrorCode.Setup_DriverNotExtracted, $"Driver bundle {driverBundle?.Name} was not extracted before loading inf {infName}");
            }

            // For a package at "X\Drivers" this checks "X\Drivers\solidnvm.inf".
            var infFile = _fileSystem.Path.Combine(driverBundle.Path, infName);

            if (!_fileSystem.File.Exists(infFile))
            {
                throw new InfDocumentException(InternalErrorCode.InfDocument_InfNotExist, $"Coudn't find {infName} in selected path");
            }

            // Parser exceptions pass through unwrapped, and _nvmeMpDocument keeps its earlier
            // value when parsing throws.
            return _parser.Parse(infFile);
        }
    }
}
