/*
 * The constructor fixes the path and its file name; the parsed parts are set afterwards through
 * the initializer, as InfParser.Parse does.
 */
using System.Collections.Generic;
using SetupCore.Interfaces.Inf;

namespace SetupCore.Inf
{
    /// <summary>
    /// What the setup reads from one INF file.
    /// </summary>
    public class InfDocument : IInfDocument
    {
        public InfDocument(string path)
        {
            Path = path;
            // For C:\d\x.inf, InfFileName is x.inf.
            InfFileName = System.IO.Path.GetFileName(path);
        }

        public string InfFileName { get; }

        public string Path { get; }

        public IEnumerable<string> DriverFiles { get; set; }

        public string CatFile { get; set; }

        public string DriverVersion { get; set; }

        public IEnumerable<string> HardwareIds { get; set; }

        public IInfTargetOsVersion TargetOsVersion { get; set; }
    }
}
