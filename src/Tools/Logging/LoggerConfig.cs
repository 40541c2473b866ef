/*
 * Settable values behind ILoggerConfig: the log folder and file name, the archive file name, its
 * size limit and a file-switch report flag.
 */
using SetupCore.Interfaces.Logging;

namespace SetupLanbero.Tools.Logging
{
    public class LoggerConfig : ILoggerConfig
    {
        public string LogDirPath { get; set; }

        public string LogFileName { get; set; }

        public string ArchiveFileName { get; set; }

        public long ArchiveAboveSize { get; set; }

        public bool ReportFileSwitchUsed { get; set; }
    }
}
