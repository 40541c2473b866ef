/*
 * Tests command-line handling and the setup logger. Each case builds a fresh parser whose logger
 * writes into a temporary folder unique to the test instance, parses the switches into a new
 * Config, validates it, and then checks the chosen mode, flags and paths. Where a failure is
 * expected, the case instead checks the internal code of the single parser exception, which
 * arrives wrapped in an AggregateException. xUnit builds a new instance for each test and disposes
 * it afterwards, so Dispose removes each test's log folder.
 */
using System;
using System.IO;
using System.Linq;
using SetupCore.Interfaces;
using SetupLanbero.CommandLine;
using SetupLanbero.Interfaces;
using SetupLanbero.Tools;
using Xunit;

namespace SetupLanbero.Tests
{
    /// <summary>
    /// The command line as AppProxy reads it: the parser fills a Config, then Config.Validate.
    /// </summary>
    public class CommandLineTests : IDisposable
    {
        /// <summary>
        /// The Guid's N format gives 32 hex digits with no hyphens, so the name works as a plain
        /// folder name.
        /// </summary>
        private readonly string _logDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs both stages, so a test sees a rejection from either the parser or Validate, and the
        /// Config comes back only when neither throws.
        /// </summary>
        private Config Parse(params string[] args)
        {
            var config = new Config();
            Parser.Parse(args, config);
            config.Validate();
            return config;
        }

        /// <summary>
        /// This is expression-bodied, so every use builds a new parser; its logger archives above 1
        /// &lt;&lt; 20 = 1,048,576 bytes.
        /// </summary>
        private CommandLineParser Parser => new CommandLineParser(TestSetup.NewLogger(_logDir, "SetupStorage.log", 1 << 20), TestSetup.FileSystem);

        /// <summary>
        /// Assert.Single fails when the aggregate holds zero or several inner exceptions, and
        /// IsType fails unless that one is exactly a CommandLineParserException, so a subclass
        /// would not pass.
        /// </summary>
        private static InternalErrorCode FailureCode(Action action)
        {
            var error = Assert.Throws<AggregateException>(action);
            return Assert.IsType<CommandLineParserException>(Assert.Single(error.InnerExceptions)).InternalErrorCode;
        }

        [Fact]
        public void HelpSwitchChoosesHelpAndListsThePublicOptions()
        {
            // Switches are expected to match with either prefix and in any letter case: "/?" and
            // "--HELP" both give Help.
            Assert.Equal(SetupMode.Help, Parse("/?").SetupMode);
            Assert.Equal(SetupMode.Help, Parse("--HELP").SetupMode);
            // Assert.Equal compares the sequences element by element, so the public options must
            // also come out in this order.
            Assert.Equal(
                new[] { "help", "report", "reportfile", "silent", "accepteula", "onlyapp", "onlydriver" },
                Parser.AvailableOptions.Where(o => o.Public).Select(o => o.FullName));
        }

        [Fact]
        public void SilentInstallNeedsTheEula()
        {
            Assert.Equal(InternalErrorCode.Setup_Eula_Not_Accepted, FailureCode(() => Parse("/s")));

            var full = Parse("/s", "/acceptEULA");
            Assert.True(full.SilentMode);
            Assert.Equal(SetupMode.FullInstallation, full.SetupMode);
            // Switch order is expected not to matter: /onlyapp before /silent still gives
            // InstallApp.
            Assert.Equal(SetupMode.InstallDrivers, Parse("/s", "/acceptEULA", "/onlydriver").SetupMode);
            Assert.Equal(SetupMode.InstallApp, Parse("/onlyapp", "/silent", "/acceptEULA").SetupMode);
        }

        [Fact]
        public void OptionMissingItsParameterFails()
        {
            Assert.Equal(InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters, FailureCode(() => Parse("/report")));
            // A following switch is not taken as the parameter: "/s" after /reportfile still
            // leaves it with none.
            Assert.Equal(InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters, FailureCode(() => Parse("/reportfile", "/s")));
        }

        [Fact]
        public void ReportPathsAreChecked()
        {
            // The embedded NUL character makes the first path invalid, and "logs/" ends in a
            // separator, so it names a folder with no file name.
            Assert.Equal(InternalErrorCode.CommandLineParser_InvalidPath, FailureCode(() => Parse("/report", "log\0dir")));
            Assert.Equal(InternalErrorCode.CommandLineParser_NoFileNameInPath, FailureCode(() => Parse("/r", "logs/")));

            var config = Parse("/reportfile", "logs/setup.log");
            // The log path is kept as given rather than resolved, unlike the extract-drivers root
            // below.
            Assert.Equal("logs/setup.log", config.LogFilePath);
            Assert.True(config.ReportFileSwitch);
        }

        [Fact]
        public void ExtractDriversResolvesAgainstTheCurrentFolderAndIsSilent()
        {
            var config = Parse("/extractdrivers", "drv");

            Assert.Equal(SetupMode.ExtractDrivers, config.SetupMode);
            Assert.True(config.SilentMode);
            // A relative root is combined with the current folder: "drv" run from C:\work gives
            // C:\work\drv.
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "drv"), config.ExtractDriversRootPath);
        }

        [Fact]
        public void LoggerWritesLevelDateMessageLinesAndArchivesAboveItsSize()
        {
            // The 100-byte threshold is small enough that the two entries below, one carrying an
            // exception chain, exceed it. The next write is therefore expected to move the file to
            // setup.log.old first.
            var logger = TestSetup.NewLogger(_logDir, "setup.log", 100);
            logger.Info("Start");
            logger.Error(new InvalidOperationException("outer", new ArgumentException("inner")), "Failed");

            var lines = File.ReadAllLines(Path.Combine(_logDir, "setup.log"));
            // Fields follow the formatter's order LEVEL, DATE_TIME, MESSAGE, joined by "|", with
            // the date in yyyy/MM/dd HH:mm:ss form.
            Assert.Matches(@"^INFO\|\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}\|Start$", lines[0]);
            Assert.StartsWith("ERROR|", lines[1]);
            // The inner exception is expected on some line, so the log holds the whole chain and
            // not just the outer message.
            Assert.Contains(lines, l => l.Contains("System.ArgumentException: inner"));

            logger.Warn("After archive");
            Assert.Contains("Start", File.ReadAllText(Path.Combine(_logDir, "setup.log.old")));
            // After archiving, the live file holds only the new WARN line, with either line
            // ending.
            Assert.Matches(@"^WARN\|.*\|After archive\r?\n$", File.ReadAllText(Path.Combine(_logDir, "setup.log")));
        }

        public void Dispose()
        {
            // The check avoids the DirectoryNotFoundException that Directory.Delete throws when no
            // step created the folder.
            if (Directory.Exists(_logDir))
            {
                Directory.Delete(_logDir, true);
            }
        }
    }
}
