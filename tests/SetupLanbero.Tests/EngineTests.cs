using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SetupCore;
using SetupCore.Inf;
using SetupCore.Interfaces;
using SetupCore.Interfaces.SystemApi;
using SetupLanbero.Interfaces;
using SetupLanbero.Interfaces.Repositories;
using SetupLanbero.Interfaces.SetupProcedures;
using SetupLanbero.Repositories;
using SetupLanbero.SetupProcedures;
using Xunit;

namespace SetupLanbero.Tests
{
    /// <summary>
    /// Each silent run through SetupModel.RunSetup, as App starts it.
    /// </summary>
    public class EngineTests
    {
        private static async Task<ISetupResult> Run(TestSetup setup, List<int> progress = null)
        {
            // The handler subscribes before the run starts, so every progress report is captured;
            // with no list given, it does nothing.
            setup.Repository.SetupModel.ProgressChanged += (sender, value) => progress?.Add(value);
            return await setup.Repository.SetupModel.RunSetup(setup.Repository.SetupConfig);
        }

        [Fact]
        public async Task FullInstallInstallsAppRedistributableAndDriver()
        {
            using (var setup = new TestSetup(SetupMode.FullInstallation))
            {
                var device = TestSetup.AddLanberoDevice();
                var progress = new List<int>();

                var result = await Run(setup, progress);

                Assert.True(result.IsSuccessful);
                Assert.True(result.NeedReboot);
                Assert.Empty(result.Errors);
                Assert.Equal(setup.Repository.InfRepository.NvmeMpDocument.Path, device.DriverInf);
                var package = Assert.Single(WindowsHost.Packages.Keys);
                // Only the prefix up to the empty resource-ID field of the package full name is
                // checked, so the publisher ID that follows is not pinned.
                Assert.StartsWith("LanberoSynergyToolkit-ebd5-4308-9506-217a18cf4f18_1.0.0.1030_x64__", package);
                Assert.Contains(package, WindowsHost.ProvisionedPackages);
                Assert.True(setup.Repository.RebootPendingApi.IsRebootPending);
                // Progress must end at 100 once all steps have run.
                Assert.Equal(100, progress.Last());
            }
        }

        [Fact]
        public async Task FullInstallFailsWhenAnEarlierProcedureFailed()
        {
            var failed = new SetupResult(false, false, InternalErrorCode.Setup_InstallationFailed);
            // The first canned step fails and the second succeeds, to check that a later success
            // does not hide an earlier failure. Nothing reads progress here, so null is passed.
            var procedure = new FullSetupProcedure(new ResultProcedure(failed), new ResultProcedure(new SetupResult(true, false)));

            var result = await procedure.RunSetup(null);

            Assert.False(result.IsSuccessful);
            // The result carries exactly the failed step's errors.
            Assert.Equal(failed.Errors, result.Errors);
        }

        [Fact]
        public async Task DriverOnlyStagesTheDriverWhenNoDeviceMatches()
        {
            using (var setup = new TestSetup(SetupMode.InstallDrivers))
            {
                // No device is added, so the test relies on no host device carrying the INF's
                // hardware IDs. The driver is then only staged in the driver store, and staging
                // asks for no restart.
                var result = await Run(setup);

                Assert.True(result.IsSuccessful);
                Assert.False(result.NeedReboot);
                Assert.Contains("solidnvm.inf", WindowsHost.DriverStore);
                Assert.Empty(WindowsHost.Packages);
            }
        }

        [Fact]
        public async Task AppOnlySkipsTheRedistributableWhenTheAppFails()
        {
            using (var setup = new TestSetup(SetupMode.InstallApp))
            {
                var app = setup.Repository.AppRepository.AppPackage;
                // Overwriting the package with text makes the app install fail. The
                // redistributable is deleted too, yet its failure code is absent from the errors,
                // so it was never tried after the app failed. The run still counts as successful,
                // with the app failure reported only as a code.
                File.WriteAllText(app.Path, "not a package");
                File.Delete(app.RedistPath);

                var result = await Run(setup);

                Assert.True(result.IsSuccessful);
                Assert.Equal(new[] { InternalErrorCode.Ui_InstallationFailed }, result.Errors);
                Assert.Empty(WindowsHost.DriverStore);
            }
        }

        [Fact]
        public async Task AppOnlyRemovesOldToolkitAppsAndWarnsWhenTheRedistributableFails()
        {
            using (var setup = new TestSetup(SetupMode.InstallApp))
            {
                // This older package shares the new one's name prefix and is expected to be
                // removed, leaving the new package as the single entry.
                WindowsHost.Packages["LanberoSynergyToolkit-old_0.9.0.0_x64__1234567890abc"] = "LanberoSynergyToolkit-old_1234567890abc";
                // A missing redistributable is expected to give only RedistributablesUnknownError,
                // with the run still successful.
                File.Delete(setup.Repository.AppRepository.AppPackage.RedistPath);

                var result = await Run(setup);

                Assert.True(result.IsSuccessful);
                Assert.Equal(new[] { InternalErrorCode.AppInstaller_RedistributablesUnknownError }, result.Errors);
                Assert.StartsWith("LanberoSynergyToolkit-ebd5", Assert.Single(WindowsHost.Packages.Keys));
            }
        }

        [Fact]
        public async Task ClientAppIsCopiedToLocalAppDataAndRun()
        {
            using (var setup = new TestSetup(SetupMode.ClientAppInstallation))
            {
                var client = setup.Repository.ClientAppRepository.ClientAppPackage;
                // Deleting the copy first proves the run writes it anew.
                File.Delete(client.ClientAppTempPath);

                var result = await Run(setup);

                Assert.True(result.IsSuccessful);
                Assert.True(File.Exists(client.ClientAppTempPath));
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanberoTelemetry", "SkyWebTelemetry.exe"), client.ClientAppTempPath);
            }
        }

        [Fact]
        public async Task ExtractionLaysOutDriverAndAppUnderTheInfBuild()
        {
            // A fresh root is used so the checked layout holds only this run's output.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (var setup = new TestSetup(SetupMode.ExtractDrivers, root))
            {
                var result = await Run(setup);

                Assert.True(result.IsSuccessful);
                // The 19041 folder matches the build the shipped INF declares, as the parsing test
                // below asserts.
                var drivers = Path.Combine(root, "production", "Windows10-x64", "19041", "Drivers", "SolidNvm");
                // OrderBy makes the check independent of the order GetFiles returns, which is not
                // guaranteed.
                Assert.Equal(new[] { "solidnvm.cat", "solidnvm.inf", "solidnvm.sys" }, Directory.GetFiles(drivers).Select(Path.GetFileName).OrderBy(f => f));
                Assert.True(File.Exists(Path.Combine(root, "production", "Appx", "LanberoSynergyToolkit.msix")));
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task ModeWithoutProcedureThrows()
        {
            using (var setup = new TestSetup(SetupMode.Help))
            {
                // Help has no setup procedure, so RunSetup is expected to throw rather than return
                // a failed result.
                var error = await Assert.ThrowsAsync<SetupException>(() => Run(setup));
                Assert.Equal(InternalErrorCode.SetupProcedure_UnexpectedSetupMode, error.InternalErrorCode);
            }
        }

        [Fact]
        public void ShippedInfParsesToItsFilesCatalogBuildAndHardwareIds()
        {
            using (var setup = new TestSetup())
            {
                var inf = setup.Repository.InfRepository.NvmeMpDocument;
                var folder = setup.Repository.DriverRepository.Drivers.Path;

                // Paths in the parsed INF are expected to be absolute, under the extracted bundle
                // folder.
                Assert.Equal(Path.Combine(folder, "solidnvm.inf"), inf.Path);
                Assert.Equal(new[] { Path.Combine(folder, "solidnvm.sys") }, inf.DriverFiles);
                Assert.Equal(Path.Combine(folder, "solidnvm.cat"), inf.CatFile);
                Assert.Equal("1.0.0.1030", inf.DriverVersion);
                Assert.Equal(19041, inf.TargetOsVersion.BuildNumber);
                // AddLanberoDevice gives its device the first of these IDs, which is why the
                // full-install test binds the driver to it.
                Assert.Equal(new[] { "PCI\\VEN_1F9A&DEV_5100", "PCI\\VEN_1F9A&DEV_5200" }, inf.HardwareIds);
            }
        }

        [Fact]
        public void InfTargetOsVersionLeavesOutWhatTheDecorationLacks()
        {
            // The decoration is split on dots: the architecture follows "NT", then come major,
            // minor, the product-type and suite-mask fields, and the build. So "10.0...19041"
            // splits into "10", "0", "", "", "19041", giving amd64, 10, 0, 19041.
            var full = new InfTargetOsVersion("NTamd64.10.0...19041");
            var bare = new InfTargetOsVersion("NTamd64");

            Assert.Equal(new object[] { "amd64", 10, 0, 19041 }, new object[] { full.Architecture, full.MajorVersion, full.MinorVersion, full.BuildNumber });
            // Missing parts are expected as null rather than zero, so a bare NTamd64 differs from
            // a decoration that states version 0.0.
            Assert.Equal(new object[] { "amd64", null, null, null }, new object[] { bare.Architecture, bare.MajorVersion, bare.MinorVersion, bare.BuildNumber });
        }

        [Fact]
        public void InfWithoutDecoratedModelsIsRejected()
        {
            var inf = Path.GetTempFileName();
            // The Manufacturer entry names a models section with no OS decoration, which the
            // parser is expected to reject; the ";" starts an INF comment.
            File.WriteAllLines(inf, new[] { "[Version]", "CatalogFile = a.cat ; comment", "[Manufacturer]", "%Mfg% = Models" });

            // The factory builds a target-OS version from each decoration string the parser finds.
            var error = Assert.Throws<InfDocumentException>(() => new InfParser(TestSetup.FileSystem, v => new InfTargetOsVersion(v)).Parse(inf));

            Assert.Equal(InternalErrorCode.InfDocument_InvalidInf, error.InternalErrorCode);
            File.Delete(inf);
        }

        [Fact]
        public void DriverBundleNotExtractedFails()
        {
            using (var setup = new TestSetup())
            {
                // The bundle reports IsExtracted as false, so Load is expected to fail with
                // Setup_DriverNotExtracted.
                var error = Assert.Throws<SetupException>(() => new InfRepository(new InfParser(TestSetup.FileSystem, v => new InfTargetOsVersion(v)), TestSetup.FileSystem).Load(new NotExtractedBundle()));

                Assert.Equal(InternalErrorCode.Setup_DriverNotExtracted, error.InternalErrorCode);
            }
        }

        /// <summary>
        /// Returns the given result at once and ignores progress, so FullSetupProcedure can be
        /// driven without real steps.
        /// </summary>
        private class ResultProcedure : ISetupProcedure
        {
            private readonly ISetupResult _result;

            public ResultProcedure(ISetupResult result) => _result = result;

            public Task<ISetupResult> RunSetup(IProgress<int> progress) => Task.FromResult(_result);
        }

        /// <summary>
        /// One object serves as both the repository and its single package. LoadBundles is not
        /// supported, so any call to it would fail the test with NotSupportedException.
        /// </summary>
        private class NotExtractedBundle : IDriverRepository, IDriverPackage
        {
            public IDriverPackage Drivers => this;

            public string Name => "SolidNvm";

            public string Path => string.Empty;

            public bool IsExtracted => false;

            public void LoadBundles(ISecureDirectory secureDirectory) => throw new NotSupportedException();
        }
    }
}
