/*
 * Describes one client app package backed by an embedded resource, with paths that are set after
 * construction.
 */
using SetupCore.Interfaces.Extensions;
using SetupLanbero.Interfaces.EmbeddedResource;
using SetupLanbero.Interfaces.Repositories;

namespace SetupLanbero.Repositories
{
    public class ClientAppPackage : IClientAppPackage
    {
        /// <summary>
        /// Path starts empty, but ClientAppPath and ClientAppTempPath are not set here, so they
        /// stay null until assigned.
        /// </summary>
        public ClientAppPackage(string name, string zipName, IEmbeddedResource embeddedResource)
        {
            Name = name;
            ZipFileName = zipName;
            Path = string.Empty;
            EmbeddedResource = embeddedResource;
            EmbeddedResource.ThrowOnNull(nameof(EmbeddedResource));
        }

        public string Name { get; set; }

        public string ClientAppPath { get; set; }

        public string ClientAppTempPath { get; set; }

        public string ZipFileName { get; set; }

        public IEmbeddedResource EmbeddedResource { get; }

        public string Path { get; set; }
    }
}
