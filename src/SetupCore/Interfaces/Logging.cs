/*
 * Logging contract: ILogger writes entries at three levels, some with an exception, and
 * ILoggerConfig names the log folder, file, archive file and rollover size.
 */
using System;

namespace SetupCore.Interfaces.Logging
{
    public interface ILogger
    {
        void Info(string message);

        void Warn(string message);

        void Warn(Exception exception, string message);

        void Error(string message);

        void Error(Exception exception);

        void Error(Exception exception, string message);

        /// <summary>
        /// Later entries go to the log the new config names.
        /// </summary>
        void ChangeConfig(ILoggerConfig config);
    }

    public interface ILoggerConfig
    {
        string LogDirPath { get; }

        string LogFileName { get; }

        string ArchiveFileName { get; }

        /// <summary>
        /// Logger compares this with the log file's length in bytes before each append.
        /// </summary>
        long ArchiveAboveSize { get; }

        bool ReportFileSwitchUsed { get; }
    }
}
