/*
 * Describes one app package backed by an embedded resource. Apart from the name, zip name and
 * resource, its properties start empty and are filled in later through their setters.
 */
using System.Collections.Generic;
using Interfaces = SetupLanbero.Interfaces;
using SetupCore.Interfaces.Extensions;

namespace SetupLanbero.Repositories
{
    public class AppPackage : Interfaces.Repositories.IAppPackage
    {
        /// <summary>
        /// Strings start as empty strings and the dependency list as an empty list rather than
        /// null, so readers need no null checks before these are set; only the embedded resource
        /// goes through ThrowOnNull.
        /// </summary>
        public AppPackage(string name, string zipName, Interfaces.EmbeddedResource.IEmbeddedResource embeddedResource)
        {
            Name = name;
            ZipFileName = zipName;
            Path = string.Empty;
            PackageFamilyName = string.Empty;
            PackageName = string.Empty;
            RedistPath = string.Empty;
            AppVersion = string.Empty;
            DependenciesPathsList = new List<string>();
            EmbeddedResource = embeddedResource;
            EmbeddedResource.ThrowOnNull(nameof(EmbeddedResource));
        }
        public string Name { get; set; }
        public string ZipFileName { get; set; }

        public Interfaces.EmbeddedResource.IEmbeddedResource EmbeddedResource { get; }

        public string Path { get; set; }

        public string PackageFamilyName { get; set; }

        public string PackageName { get; set; }

        public string RedistPath { get; set; }

        public List<string> DependenciesPathsList { get; set; }

        public string AppVersion { get; set; }
    }
}
