using System;
using System.IO;
using SetupCore;
using SetupCore.Interfaces.Logging;
using SetupCore.SystemApi;
using SetupLanbero.DependencyInjection;
using SetupLanbero.EmbeddedResources;
using SetupLanbero.Interfaces;
using SetupLanbero.Repositories;
using SetupLanbero.Tools;
using SetupLanbero.Tools.Formatters;
using SetupLanbero.Tools.Logging;
using Xunit;

// The stand-ins keep Windows' state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupLanbero.Tests
{
    /// <summary>
    /// The composition the program makes, with the bundles loaded as App does at start, through
    /// an extractor given the program's assembly (the test host has no entry assembly).
    /// </summary>
    public sealed class TestSetup : IDisposable
    {
        public TestSetup(SetupMode mode = SetupMode.NotSet, string extractRoot = null)
        {
            WindowsHost.Atoms.Clear();
            WindowsHost.DriverStore.Clear();
            WindowsHost.Packages.Clear();
            WindowsHost.ProvisionedPackages.Clear();
            WindowsHost.RestartRequested = false;
            LogDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Logger = NewLogger(LogDir, "SetupStorage.log", 10 * 1024 * 1024);
            Config = new Config { SetupMode = mode, ExtractDriversRootPath = extractRoot };
            Repository = new SetupDependenciesRepository(Logger, FileSystem, Config, code => ExitCode = code);

            var extractor = new EmbeddedResourceExtractor(Logger, typeof(Config).Assembly);
            new SetupCore.Driver.DriverRepository(Logger, extractor, FileSystem).LoadBundles(Repository.SetupDataDirectory);
            new AppRepository(Logger, extractor, FileSystem).LoadBundles(Repository.SetupDataDirectory);
            new ClientAppRepository(Logger, extractor, FileSystem).LoadBundles(Repository.SetupDataDirectory);
            Repository.InfRepository.Load(Repository.DriverRepository);
            Repository.PlatformConfiguration.DetectPlatformConfiguration();
        }

        public static FileSystem FileSystem { get; } = new FileSystem();

        public string LogDir { get; }

        public ILogger Logger { get; }

        public Config Config { get; }

        public SetupDependenciesRepository Repository { get; }

        public WindowsError? ExitCode { get; private set; }

        /// <summary>
        /// A Logger made as AppProxy makes it.
        /// </summary>
        public static Logger NewLogger(string dir, string file, long archiveAboveSize)
        {
            var config = new LoggerConfig { LogDirPath = dir, LogFileName = file, ArchiveFileName = file + ".old", ArchiveAboveSize = archiveAboveSize };
            var formatter = new LogEntryFormatter(new[] { LogOutputField.LEVEL, LogOutputField.DATE_TIME, LogOutputField.MESSAGE }, "yyyy/MM/dd HH:mm:ss", "|");
            return new Logger(config, new ObjectDecoder(), formatter, FileSystem, d => new SecureDirectory(FileSystem, d), f => new SecureFile(FileSystem, f));
        }

        /// <summary>
        /// A device the driver's INF matches, with another driver bound: installing takes a restart.
        /// </summary>
        public static HostDevice AddLanberoDevice()
        {
            var device = new HostDevice("PCI\\VEN_1F9A&DEV_5100\\0", "Lanbero NVMe", new[] { "PCI\\VEN_1F9A&DEV_5100&REV_01", "PCI\\VEN_1F9A&DEV_5100" }, "stornvme.inf");
            WindowsHost.Devices.Add(device);
            return device;
        }

        public void Dispose()
        {
            WindowsHost.Devices.RemoveAll(d => d.DeviceId.StartsWith("PCI\\VEN_1F9A"));
            Repository.Dispose();
            Directory.Delete(LogDir, true);
        }
    }
}
