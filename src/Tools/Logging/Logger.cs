/*
 * Writes log entries to a file chosen by the current ILoggerConfig. Each Write holds one lock,
 * creates the folder and file on the first entry after a config is set, moves an oversized log to
 * the archive name, then appends the formatted line. ChangeConfig takes the same lock, so an entry
 * goes wholly to the old or the new log.
 */
using System;
using SetupCore;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Logging;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Tools.Formatters;

namespace SetupLanbero.Tools.Logging
{
    /// <summary>
    /// Appends formatted entries to LogDirPath\LogFileName. A log grown above ArchiveAboveSize is
    /// moved to ArchiveFileName beside it, replacing an older archive, and a new log begins.
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// Serializes writes and config changes, so the size check, move and append of one entry
        /// are not interleaved with another.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ObjectDecoder _objectDecoder;
        private readonly LogEntryFormatter _logEntryFormatter;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Called once per config; the ISecureDirectory it returns is not disposed here, so the log
        /// folder and its files remain.
        /// </summary>
        private readonly Func<string, ISecureDirectory> _secureDirectoryCreator;
        private readonly Func<string, SecureFile> _secureFileCreator;
        private ILoggerConfig _config;
        /// <summary>
        /// Null means the next entry must create the folder and file of the current config.
        /// </summary>
        private string _logDirPath;

        public Logger(
            ILoggerConfig config,
            ObjectDecoder objectDecoder,
            LogEntryFormatter logEntryFormatter,
            IFileSystem fileSystem,
            Func<string, ISecureDirectory> secureDirectoryCreator,
            Func<string, SecureFile> secureFileCreator)
        {
            _config = config;
            _objectDecoder = objectDecoder;
            _logEntryFormatter = logEntryFormatter;
            _fileSystem = fileSystem;
            _secureDirectoryCreator = secureDirectoryCreator;
            _secureFileCreator = secureFileCreator;
        }

        /// <summary>
        /// CommonApplicationData is usually C:\ProgramData, giving
        /// C:\ProgramData\Lanbero\SetupLogs.
        /// </summary>
        public static string GetDefaultLogDirectoryName()
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lanbero", "SetupLogs");
        }

        public void ChangeConfig(ILoggerConfig config)
        {
            lock (_lock)
            {
                _config = config;
                // Clearing the folder makes the next Write create the new config's folder and log
                // file.
                _logDirPath = null;
            }
        }

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        /// <summary>
        /// The decoded exception goes on the lines after the message, within the same entry.
        /// </summary>
        public void Warn(Exception exception, string message) => Write("WARN", message + Environment.NewLine + _objectDecoder.Decode(exception));

        public void Error(string message) => Write("ERROR", message);

        public void Error(Exception exception) => Write("ERROR", _objectDecoder.Decode(exception));

        public void Error(Exception exception, string message) => Write("ERROR", message + Environment.NewLine + _objectDecoder.Decode(exception));

        private void Write(string level, string message)
        {
            lock (_lock)
            {
                // The folder and the log file are made when the first entry of a config is written;
                // later entries, and a log begun again after archiving, are created by the append.
                if (_logDirPath == null)
                {
                    _logDirPath = _secureDirectoryCreator(_config.LogDirPath).SecurePath;
                    _secureFileCreator(_fileSystem.Path.Combine(_logDirPath, _config.LogFileName));
                }

                var logFilePath = _fileSystem.Path.Combine(_logDirPath, _config.LogFileName);
                // The size is checked before appending, so a log can pass the limit by one entry.
                // Example: limit 1048576, log 1048600 bytes: the log is moved to the archive and
                // this entry starts a new file.
                if (_fileSystem.File.Exists(logFilePath) && _fileSystem.File.GetLength(logFilePath) > _config.ArchiveAboveSize)
                {
                    var archivePath = _fileSystem.Path.Combine(_logDirPath, _config.ArchiveFileName);
                    if (_fileSystem.File.Exists(archivePath))
                    {
                        // Only one archive is kept; the old one is deleted because File.Move fails
                        // on an existing destination.
                        _fileSystem.File.Delete(archivePath);
                    }

                    _fileSystem.File.Move(logFilePath, archivePath);
                }

                // After a move this append creates the log file again.
                _fileSystem.File.AppendAllText(logFilePath, _logEntryFormatter.Format(level, message) + Environment.NewLine);
            }
        }
    }
}
