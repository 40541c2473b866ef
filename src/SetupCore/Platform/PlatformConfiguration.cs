/*
 * Decides whether this Windows build meets the INF's minimum. DetectPlatformConfiguration must run
 * first: it reads the TargetOSVersion from the NVMe INF document and the running OS version, and
 * until then both fields are null and IsOsSupported throws.
 */
using System;
using SetupCore.Interfaces.Inf;
using SetupCore.Interfaces.Platform;
using SetupLanbero.Interfaces.Repositories;

namespace SetupCore.Platform
{
    /// <summary>
    /// Compares this Windows version with the TargetOSVersion of the loaded NVMe INF.
    /// </summary>
    public class PlatformConfiguration : IPlatformConfiguration
    {
        private readonly IInfRepository _infRepository;
        /// <summary>
        /// Set only by DetectPlatformConfiguration; InfOsVersion returns null before that call.
        /// </summary>
        private IInfTargetOsVersion _infOsVersion;
        private Version _osVersion;

        public PlatformConfiguration(IInfRepository infRepository)
        {
            _infRepository = infRepository;
        }

        public void DetectPlatformConfiguration()
        {
            _infOsVersion = _infRepository.NvmeMpDocument.TargetOsVersion;
            _osVersion = Environment.OSVersion.Version;
        }

        public IInfTargetOsVersion InfOsVersion() => _infOsVersion;

        public bool IsOsSupported()
        {
            // Parts the decoration leaves out count as 0: "NTamd64.10.0...19041" gives 10.0.19041,
            // and "NTamd64" alone gives 0.0.0, which every OS meets.
            var target = new Version(_infOsVersion.MajorVersion ?? 0, _infOsVersion.MinorVersion ?? 0, _infOsVersion.BuildNumber ?? 0);
            // Only major, minor and build are compared; the OS revision is dropped. Example: OS
            // 10.0.22631 against target 10.0.19041 gives true.
            return new Version(_osVersion.Major, _osVersion.Minor, _osVersion.Build) >= target;
        }
    }
}
