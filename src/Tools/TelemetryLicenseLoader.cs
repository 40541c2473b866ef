using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.EmbeddedResource;

namespace SetupLanbero.Tools
{
    /// <summary>
    /// Reads the telemetry client's licence text embedded in the installer.
    /// </summary>
    public class TelemetryLicenseLoader : LicenseLoader, ITelemetryLicenseLoader
    {
        public TelemetryLicenseLoader(IEmbeddedResourceExtractor embeddedResourceExtractor)
            : base(embeddedResourceExtractor, "SetupLanbero.Payloads.TelemetryLicense.txt")
        {
        }
    }
}
