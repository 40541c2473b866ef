/*
 * Maps each setup failure to a number and to the resource string shown for it. Values are grouped
 * by hundreds per area: 1 is the generic fallback, 1xx the setup steps, 2xx command-line parsing,
 * 3xx unpacking the installer and reading its INF, 4xx driver, image and restart work, 5xx
 * warnings and 6xx the client app. SetupException stores a code as its int value, so a renumbered
 * member no longer matches codes already stored.
 */
using SetupCore.Resources;

namespace SetupCore.Interfaces
{
    /// <summary>
    /// Internal error codes of the setup. Each names the Localization.Languages.Resources string
    /// shown for it; a code marked as a warning comes with a successful result.
    /// </summary>
    public enum InternalErrorCode
    {
        /// <summary>
        /// The fallback code; it is also the lowest value, as no member uses 0.
        /// </summary>
        [ResourceKey("ERROR_GENERIC")]
        Unknown = 1,

        [ResourceKey("ERROR_INSTALLATION_FAILED")]
        Setup_InstallationFailed = 100,
        [ResourceKey("ERROR_OS_NOT_SUPPORTED")]
        Setup_OsNotSupported = 101,
        [ResourceKey("ERROR_PLATFORM_NOT_SUPPORTED")]
        Setup_PlatformNotSupported = 102,
        [ResourceKey("ERROR_DRIVER_NOT_EXTRACTED")]
        Setup_DriverNotExtracted = 103,
        [ResourceKey("ERROR_EULA_NOT_ACCEPTED")]
        Setup_Eula_Not_Accepted = 104,
        /// <summary>
        /// These three codes, and the first parser code below, share one resource string, so the
        /// user sees the same text for each; only the code tells them apart.
        /// </summary>
        [ResourceKey("ERROR_INVALID_COMMAND_LINE")]
        Setup_InvalidParameter_WrongOption = 105,
        [ResourceKey("ERROR_INVALID_COMMAND_LINE")]
        Setup_InvalidParameter_WrongArgument = 106,
        [ResourceKey("ERROR_INVALID_COMMAND_LINE")]
        Setup_InvalidParameter_MissingOption = 107,

        /// <summary>
        /// The parser's own failures, kept apart from the 1xx command-line codes above.
        /// </summary>
        [ResourceKey("ERROR_INVALID_COMMAND_LINE")]
        CommandLineParser_InsufficientNumberOfParameters = 200,
        [ResourceKey("ERROR_INVALID_PATH")]
        CommandLineParser_InvalidPath = 201,
        [ResourceKey("ERROR_INVALID_PATH")]
        CommandLineParser_NoFileNameInPath = 202,

        /// <summary>
        /// Every 3xx code means the installer's own payload could not be read or unpacked, so they
        /// all show the corrupted-installer text.
        /// </summary>
        [ResourceKey("ERROR_CORRUPTED_INSTALLER")]
        EmbeddedResourceExtractor_UnableToGetEntryAssembly = 300,
        [ResourceKey("ERROR_CORRUPTED_INSTALLER")]
        EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed = 301,
        [ResourceKey("ERROR_CORRUPTED_INSTALLER")]
        DriverRepository_DriverExtractFailed = 302,
        [ResourceKey("ERROR_CORRUPTED_INSTALLER")]
        InfDocument_InfNotExist = 303,
        [ResourceKey("ERROR_CORRUPTED_INSTALLER")]
        InfDocument_InvalidInf = 304,

        /// <summary>
        /// Failures while installing, injecting drivers, raising the UEFI privilege or restarting.
        /// </summary>
        [ResourceKey("ERROR_DRIVER_INSTALLATION_FAILED")]
        DriverInstaller_InstallationFailed = 400,
        [ResourceKey("ERROR_UNEXPECTED_SETUP_MODE")]
        SetupProcedure_UnexpectedSetupMode = 401,
        [ResourceKey("ERROR_DRIVER_INJECTION_FAILED")]
        SetupProcedure_DriverInjectionFailed = 402,
        [ResourceKey("ERROR_UEFI_PRIVILEGE")]
        UefiManager_SetPrivilegeFailed = 403,
        [ResourceKey("ERROR_RESTART_FAILED")]
        SystemRestart_Failed = 404,

        /// <summary>
        /// Each 5xx code carries both attributes with the same key, so the finish step can show the
        /// same text as a warning message.
        /// </summary>
        [ResourceKey("WARNING_UI_INSTALLATION_FAILED")]
        [Warning("WARNING_UI_INSTALLATION_FAILED")]
        Ui_InstallationFailed = 500,
        [ResourceKey("WARNING_UI_UNINSTALLATION_FAILED")]
        [Warning("WARNING_UI_UNINSTALLATION_FAILED")]
        Ui_UninstallationFailed = 501,
        [ResourceKey("WARNING_REDISTRIBUTABLES_FAILED")]
        [Warning("WARNING_REDISTRIBUTABLES_FAILED")]
        AppInstaller_RedistributablesUnknownError = 502,

        /// <summary>
        /// Both client app codes show one string; the code tells extraction from installation
        /// failure.
        /// </summary>
        [ResourceKey("ERROR_CLIENT_APP_INSTALLATION_FAILED")]
        ClientAppInstaller_ExtractFailed = 600,
        [ResourceKey("ERROR_CLIENT_APP_INSTALLATION_FAILED")]
        ClientAppInstaller_ClientAppInstallationUnknownError = 601,
    }
}
