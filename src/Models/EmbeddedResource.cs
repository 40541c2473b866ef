/*
 * Closed set of embedded payloads. The constructor is private, so the three static instances are
 * the only ones, and each holds the manifest name of a zip payload.
 */
using SetupLanbero.Interfaces.EmbeddedResource;

namespace SetupLanbero.Models
{
    /// <summary>
    /// The payloads embedded in the installer, by manifest resource name.
    /// </summary>
    public class EmbeddedResource : IEmbeddedResource
    {
        public static readonly EmbeddedResource UiComponent = new EmbeddedResource("SetupLanbero.Payloads.UiComponent.zip");
        public static readonly EmbeddedResource ClientApp = new EmbeddedResource("SetupLanbero.Payloads.ClientApp.zip");
        public static readonly EmbeddedResource SolidNvmDriver = new EmbeddedResource("SetupLanbero.Payloads.SolidNvm.zip");

        private EmbeddedResource(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
