using SetupCore.Interfaces.Inf;

namespace SetupCore.Inf
{
    /// <summary>
    /// Parses a TargetOSVersion decoration such as "NTamd64.10.0...19041": architecture amd64,
    /// version 10.0, no product type or suite mask, build 19041. A part left out stays null.
    /// </summary>
    public class InfTargetOsVersion : IInfTargetOsVersion
    {
        private readonly string _decoration;

        public InfTargetOsVersion(string decoration)
        {
            _decoration = decoration;
            var parts = decoration.Split('.');
            Architecture = parts[0].Length > 2 ? parts[0].Substring(2) : string.Empty;
            MajorVersion = Part(parts, 1);
            MinorVersion = Part(parts, 2);
            BuildNumber = Part(parts, 5);
        }

        public string Architecture { get; }

        public int? MajorVersion { get; }

        public int? MinorVersion { get; }

        public int? BuildNumber { get; }

        public override string ToString() => _decoration;

        private static int? Part(string[] parts, int index)
        {
            return index < parts.Length && int.TryParse(parts[index], out var value) ? value : (int?)null;
        }
    }
}
