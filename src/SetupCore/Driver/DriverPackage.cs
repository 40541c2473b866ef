/*
 * State of one driver bundle. The name, zip name and payload are fixed at construction, while Path
 * starts empty; DriverRepository sets Path and IsExtracted after unpacking.
 */
using SetupLanbero.Interfaces.EmbeddedResource;
using SetupLanbero.Interfaces.Repositories;

namespace SetupCore.Driver
{
    public class DriverPackage : IDriverPackage
    {
        public DriverPackage(string name, string zipFileName, IEmbeddedResource embeddedResource)
        {
            Name = name;
            ZipFileName = zipFileName;
            EmbeddedResource = embeddedResource;
            Path = string.Empty;
        }

        public string Name { get; }

        public string ZipFileName { get; }

        public IEmbeddedResource EmbeddedResource { get; }

        public string Path { get; set; }

        public bool IsExtracted { get; set; }
    }
}
