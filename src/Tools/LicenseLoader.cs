/*
 * Loads the EULA text from a resource embedded in the installer. License stays null until
 * LoadLicenseAsync has completed.
 */
using System.Threading.Tasks;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.EmbeddedResource;

namespace SetupLanbero.Tools
{
    /// <summary>
    /// Reads the EULA text embedded in the installer.
    /// </summary>
    public class LicenseLoader : ILicenseLoader
    {
        private readonly IEmbeddedResourceExtractor _embeddedResourceExtractor;
        private readonly string _resourceName;

        /// <summary>
        /// The public constructor fixes the resource name of the EULA text.
        /// </summary>
        public LicenseLoader(IEmbeddedResourceExtractor embeddedResourceExtractor)
            : this(embeddedResourceExtractor, "SetupLanbero.Payloads.License.txt")
        {
        }

        /// <summary>
        /// Lets a derived class read another embedded resource with the same loading code.
        /// </summary>
        protected LicenseLoader(IEmbeddedResourceExtractor embeddedResourceExtractor, string resourceName)
        {
            _embeddedResourceExtractor = embeddedResourceExtractor;
            _resourceName = resourceName;
        }

        public string License { get; private set; }

        public async Task LoadLicenseAsync()
        {
            // Whatever ExtractToString returns, including null, becomes License.
            License = await _embeddedResourceExtractor.ExtractToString(_resourceName);
        }
    }
}
