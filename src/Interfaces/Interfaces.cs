/*
 * Shared contracts of the setup. They cover a generic factory, the setup-mode and exit-code enums,
 * and the model that runs an installation and reports progress. They also cover error-code
 * handling, the license loaders, and the config that command-line options fill. The remaining
 * contracts are the resource extractor, the repositories that unpack payload bundles into a secure
 * directory, and the setup procedures with their shared result type. Results carry
 * InternalErrorCode lists, which the error-code handler splits into fatal errors and warnings
 * shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SetupCore.Interfaces;
using SetupLanbero.Interfaces.Config;
using SetupLanbero.Interfaces.SetupProcedures;

namespace SetupLanbero.Interfaces
{
    /// <summary>
    /// With out and in variance, a factory of a derived result can stand in where a base result is
    /// expected, and one taking base arguments can stand in where derived arguments are passed.
    /// </summary>
    public interface IFactory<out TResult, in TArgs>
    {
        TResult Create(TArgs args);
    }

    public enum SetupMode
    {
        /// <summary>
        /// Default value 0; /silent treats it as "no mode chosen" and replaces it with
        /// FullInstallation.
        /// </summary>
        NotSet,
        Help,
        FullInstallation,
        InstallApp,
        InstallDrivers,
        ClientAppInstallation,
        ExtractDrivers
    }

    /// <summary>
    /// The Windows Installer exit codes the setup ends with.
    /// </summary>
    public enum WindowsError
    {
        SUCCESS = 0,
        INSTALL_USEREXIT = 1602,
        INSTALL_FAILURE = 1603,
        INSTALL_PLATFORM_UNSUPPORTED = 1633,
        INVALID_COMMAND_LINE = 1639,
        /// <summary>
        /// RedistInstaller also counts 3010 from the redistributable's installer as installed.
        /// </summary>
        SUCCESS_REBOOT_REQUIRED = 3010
    }

    public interface ISetupModel
    {
        /// <summary>
        /// Progress of the running setup, 0 to 100.
        /// </summary>
        event EventHandler<int> ProgressChanged;

        /// <summary>
        /// Progress is reported through ProgressChanged rather than through an IProgress argument.
        /// </summary>
        Task<ISetupResult> RunSetup(IConfig config);
    }

    public interface IErrorCodesHandler
    {
        string GetUserFriendlyMessage(Exception exception);

        string GetUserFriendlyMessage(InternalErrorCode code);

        IEnumerable<string> GetFilteredWarningsDataTemplates(IEnumerable<InternalErrorCode> warnings);

        IEnumerable<InternalErrorCode> GetWarningCodesForUser(IEnumerable<InternalErrorCode> errors);

        IEnumerable<InternalErrorCode> GetFatalErrors(IEnumerable<InternalErrorCode> errors);
    }

    public interface ILicenseLoader
    {
        string License { get; }

        Task LoadLicenseAsync();
    }

    /// <summary>
    /// Same members as ILicenseLoader but a distinct type, so a dependency container can resolve
    /// the telemetry license separately from the main one.
    /// </summary>
    public interface ITelemetryLicenseLoader
    {
        string License { get; }

        Task LoadLicenseAsync();
    }
}

namespace SetupLanbero.Interfaces.Config
{
    /// <summary>
    /// The command-line options fill this: /onlyapp sets OnlyApp and SetupMode, /silent sets
    /// SilentMode and possibly SetupMode, and /reportfile sets LogFilePath and ReportFileSwitch.
    /// </summary>
    public interface IConfig
    {
        SetupMode SetupMode { get; set; }

        bool SilentMode { get; set; }

        bool EulaAccepted { get; set; }

        bool OnlyDriver { get; set; }

        bool OnlyApp { get; set; }

        string LogDirPath { get; set; }

        string LogFilePath { get; set; }

        bool ReportFileSwitch { get; set; }

        string ExtractDriversRootPath { get; set; }
    }
}

namespace SetupLanbero.Interfaces.EmbeddedResource
{
    public interface IEmbeddedResource
    {
        /// <summary>
        /// The manifest resource name.
        /// </summary>
        string Name { get; }
    }

    public interface IEmbeddedResourceExtractor
    {
        void ExtractToFile(IEmbeddedResource resource, string filePath);

        Task ExtractToFileAsync(IEmbeddedResource resource, string filePath);

        Task<string> ExtractToString(string resourceName);

        IEnumerable<string> GetEnumerableResources();
    }
}

namespace SetupLanbero.Interfaces.Repositories
{
    using SetupCore.Interfaces.Inf;
    using SetupLanbero.Interfaces.EmbeddedResource;

    public interface IDriverPackage
    {
        string Name { get; }

        /// <summary>
        /// The folder the bundle is extracted to.
        /// </summary>
        string Path { get; }

        bool IsExtracted { get; }
    }

    /// <summary>
    /// In DriverRepository, Drivers exists before LoadBundles runs, but its Path stays empty and
    /// IsExtracted stays false until an extraction succeeds.
    /// </summary>
    public interface IDriverRepository
    {
        IDriverPackage Drivers { get; }

        void LoadBundles(ISecureDirectory secureDirectory);
    }

    public interface IInfRepository
    {
        IInfDocument NvmeMpDocument { get; }

        void Load(IDriverRepository driverBundles);
    }

    /// <summary>
    /// Unlike IDriverPackage, most members have setters, so the path and package details can be
    /// filled in after construction.
    /// </summary>
    public interface IAppPackage
    {
        string Name { get; set; }

        string ZipFileName { get; set; }

        IEmbeddedResource EmbeddedResource { get; }

        string Path { get; set; }

        string PackageFamilyName { get; set; }

        string PackageName { get; set; }

        string RedistPath { get; set; }

        List<string> DependenciesPathsList { get; set; }

        string AppVersion { get; set; }
    }

    public interface IAppRepository
    {
        IAppPackage AppPackage { get; }

        void LoadBundles(ISecureDirectory secureDirectory);
    }

    public interface IClientAppPackage
    {
        string Name { get; set; }

        string ZipFileName { get; set; }

        IEmbeddedResource EmbeddedResource { get; }

        string Path { get; set; }

        string ClientAppPath { get; set; }

        string ClientAppTempPath { get; set; }
    }

    public interface IClientAppRepository
    {
        IClientAppPackage ClientAppPackage { get; }

        void LoadBundles(ISecureDirectory secureDirectory);
    }
}

namespace SetupLanbero.Interfaces.SetupProcedures
{
    using SetupCore.Interfaces.Inf;

    /// <summary>
    /// Errors may list codes next to a successful result; a failed app installation, for instance,
    /// is returned as a warning.
    /// </summary>
    public interface ISetupResult
    {
        bool IsSuccessful { get; }

        bool NeedReboot { get; }

        IEnumerable<InternalErrorCode> Errors { get; }
    }

    public interface ISetupProcedure
    {
        /// <summary>
        /// Progress runs from 0 to 100; CumulatedProgress.Get can map a sub-step onto part of that
        /// range.
        /// </summary>
        Task<ISetupResult> RunSetup(IProgress<int> progress);
    }

    public interface IExtractDriversSetupProcedure : ISetupProcedure
    {
        /// <summary>
        /// The folder the production layout is extracted under.
        /// </summary>
        string DestinationRootDirectory { get; set; }
    }

    /// <summary>
    /// TryInstallDriver and InstallApp report failure through an ISetupResult, while InstallUi,
    /// InstallRedistributables and InstallDriver return only a bool.
    /// </summary>
    public interface IBaseSetupProcedureMethods
    {
        /// <summary>
        /// Installs the driver; a failure comes back as an unsuccessful result with its code.
        /// </summary>
        Task<ISetupResult> TryInstallDriver(IInfDocument infDocument, IProgress<int> progress, bool forceOnDevice);

        /// <summary>
        /// Installs the app package; a failure is a warning (Ui_InstallationFailed).
        /// </summary>
        Task<ISetupResult> InstallApp(string msixPath);

        Task<ISetupResult> ProvisionPackageForAllUsers(string packageName, Version version);

        /// <summary>
        /// Removes the toolkit packages of other package families.
        /// </summary>
        Task<ISetupResult> UninstallOldApps(string packageFamilyName);

        Task<ISetupResult> TryInstallRedist(string redistPath);

        Task<bool> InstallUi(string msixPath);

        Task<bool> InstallRedistributables(string redistPath);

        Task<bool> InstallDriver(IInfDocument infDocument, IProgress<int> progress, bool forceOnDevice);

        /// <summary>
        /// Takes the same driver paths and progress as
        /// DriverInjector.InjectDriverToRecoveryPartitionsAsync.
        /// </summary>
        Task<ISetupResult> TryInjectDrivers(IEnumerable<string> driversPaths, IProgress<int> injectionProgress);
    }
}
