using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SetupCore.Interfaces.Inf;

namespace SetupCore.Interfaces
{
    /// <summary>
    /// Progress that maps the 0-100 of each part of a procedure into its own slice.
    /// </summary>
    public interface ICumulatedProgress : IProgress<int>
    {
        IProgress<int> Get(int begin, int end);
    }
}

namespace SetupCore.Interfaces.Cim
{
    /// <summary>
    /// CIM (WMI) access: instances are property bags keyed by property name.
    /// </summary>
    public interface ICimHelper
    {
        IEnumerable<IDictionary<string, object>> GetInstances(string cimNamespace, string className);

        /// <summary>
        /// Invokes a method on a class (instance null) or on an instance; returns its ReturnValue.
        /// </summary>
        uint InvokeMethod(string cimNamespace, string className, IDictionary<string, object> instance, string methodName, IDictionary<string, object> arguments);
    }
}

namespace SetupCore.Interfaces.Driver
{
    public interface IDriverInstaller
    {
        /// <summary>
        /// Returns whether a reboot is needed to finish the installation.
        /// </summary>
        Task<bool> InstallDriverAsync(IInfDocument infDocument, bool forceOnDevice);
    }

    /// <summary>
    /// The device installation functions of newdev.dll.
    /// </summary>
    public interface INativeDriverInstaller
    {
        /// <summary>
        /// Installs the INF on the present devices with the hardware ID; false when none is
        /// present or the installation failed.
        /// </summary>
        bool UpdateDriverForPlugAndPlayDevices(string hardwareId, string infPath, bool force, out bool rebootRequired);

        /// <summary>
        /// Stages the INF's driver package in the driver store.
        /// </summary>
        bool DiInstallDriver(string infPath, out bool rebootRequired);
    }
}

namespace SetupCore.Interfaces.Dism
{
    public interface IDismApi
    {
        void MountImage(string imageFilePath, int imageIndex, string mountPath);

        void AddDriver(string mountPath, string driverPath);

        void UnmountImage(string mountPath, bool commitChanges);
    }
}

namespace SetupCore.Interfaces.DriverInjection
{
    public interface IDriverInjector
    {
        /// <summary>
        /// Adds the drivers (INF paths) to the recovery image of each recovery partition.
        /// </summary>
        Task InjectDriverToRecoveryPartitionsAsync(IEnumerable<string> driversPaths, IProgress<int> progress);
    }
}

namespace SetupCore.Interfaces.Hardware
{
    public interface IDevice
    {
        string DeviceId { get; }

        string Name { get; }

        IEnumerable<string> HardwareIds { get; }
    }

    public interface IHardwareChecker
    {
        Task<IEnumerable<IDevice>> GetDevicesAsync();
    }
}

namespace SetupCore.Interfaces.Inf
{
    public interface IInfDocument
    {
        string InfFileName { get; }

        /// <summary>
        /// Full path of the INF file.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Full paths of the files the INF copies, beside the INF.
        /// </summary>
        IEnumerable<string> DriverFiles { get; }

        /// <summary>
        /// Full path of the catalog file.
        /// </summary>
        string CatFile { get; }

        string DriverVersion { get; }

        IEnumerable<string> HardwareIds { get; }

        IInfTargetOsVersion TargetOsVersion { get; }
    }

    /// <summary>
    /// The TargetOSVersion decoration: NT[architecture][.[OSMajorVersion][.[OSMinorVersion]
    /// [.[ProductType][.[SuiteMask][.[BuildNumber]]]]]].
    /// </summary>
    public interface IInfTargetOsVersion
    {
        string Architecture { get; }

        int? MajorVersion { get; }

        int? MinorVersion { get; }

        int? BuildNumber { get; }
    }

    public interface IInfParser
    {
        IInfDocument Parse(string infFilePath);
    }

    public interface IInfChecker
    {
        /// <summary>
        /// Whether a present device has one of the INF's hardware IDs.
        /// </summary>
        Task<bool> IsDevicePresentAsync(IInfDocument infDocument);
    }
}

namespace SetupCore.Interfaces.Platform
{
    public interface IPlatformConfiguration
    {
        void DetectPlatformConfiguration();

        IInfTargetOsVersion InfOsVersion();

        /// <summary>
        /// Whether this Windows build is one the INF targets.
        /// </summary>
        bool IsOsSupported();
    }
}

namespace SetupCore.Interfaces.Uefi
{
    public interface IUefiManager
    {
    }
}

namespace SetupCore.Interfaces.App
{
    public interface IAppInstaller
    {
        /// <summary>
        /// Full names of the installed toolkit packages of any other package family.
        /// </summary>
        IEnumerable<string> GetOldToolkitAppsExcluding(string packageFamilyName);

        Task<bool> UninstallAppAsync(string packageFullName);

        Task<bool> InstallAppAsync(string msixPath);

        Task ProvisionAppAsync(string packageName, Version version);
    }

    public interface IRedistInstaller
    {
        Task<bool> InstallRedistAsync(string redistPath);
    }
}
