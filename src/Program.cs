/*
 * Entry point that runs in two passes. The first pass, in the default application domain,
 * restricts native DLL loading to System32 and re-executes this same assembly in a new domain with
 * base-directory probing turned off. The second pass, inside that domain, takes a named mutex so
 * that only one instance runs. It then hooks assembly resolution to load dependencies and
 * localization satellites from embedded resources, shows a splash screen unless the run is silent,
 * and hands over to AppProxy. The class also provides the fatal-error reporting that App uses, as
 * a message box or console text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Policy;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using Localization.Languages;
using System.IO;
using System.Text.RegularExpressions;
using SetupLanbero.Interfaces;

namespace SetupLanbero
{
    internal class Program
    {
        /// <summary>
        /// ExecuteAssembly returns the inner Main's result, so the default-domain Main returns
        /// whatever RunApp produced.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_SYSTEM32);
                if (AppDomain.CurrentDomain.IsDefaultAppDomain())
                {                
                    AppDomainSetup domainSetup = AppDomain.CurrentDomain.SetupInformation;
                    // With probing turned off, assemblies that are not already loaded have to come
                    // from the Resolve handler registered in the second pass.
                    domainSetup.DisallowApplicationBaseProbing = true;
                    System.Security.PermissionSet permSet = new System.Security.PermissionSet(PermissionState.Unrestricted);
                    return AppDomain.CreateDomain(
                        "SetupLanberoDomain", null, domainSetup, permSet, new StrongName[] { }).ExecuteAssembly(typeof(Program).Assembly.Location, args);
                }
                else
                {                
                    // A second instance in the same session finds the mutex already created and
                    // returns 1618 without starting anything.
                    using (Mutex mutex = new Mutex(true, "SetupLanbero_Mutex", out var createdNew))
                    {
                        if (!createdNew)
                        {
                            return 1618;
                        }
                        // The handlers are in place before the splash screen and AppProxy are
                        // created, so assemblies those types require can be resolved from embedded
                        // resources.
                        AppDomain.CurrentDomain.AssemblyResolve += Resolve;
                        AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += Resolve;
                        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                        // The light IsSilent check is used here because full command-line parsing
                        // only happens later, in AppProxy.
                        if (!IsSilent(args))
                        {
                            SetupLanbero.Main.SplashScreen splashScreen = new SetupLanbero.Main.SplashScreen();
                            splashScreen.Show();
                        }
                        AppProxy appProxy = new AppProxy();
                        return appProxy.RunApp(args);
                    }                 
                }
            }
            catch (Exception e)
            {
                // Any exception escaping either pass is shown in a message box, and the process
                // returns INSTALL_FAILURE.
                HandleFatalExceptionWithPrompt(e.HResult);
                return (int)WindowsError.INSTALL_FAILURE;
            }
        }        

        /// <summary>
        /// Starts from a fixed English message that shows the code as eight hex digits, so 5
        /// appears as 0x00000005. Localized text replaces it only when a Localization.resources
        /// assembly is already loaded.
        /// </summary>
        public static void HandleFatalExceptionWithPrompt(int errorCode)
        {
            string newLine = Environment.NewLine;
            string message = string.Format("The Lanbero Technology installer ran into problem.{0} {1} Internal error code: 0x{2:X8} {3} {4} Visit support-portal.example/en/support for help.", 
                                             newLine, 
                                             newLine, 
                                             errorCode, 
                                             newLine, 
                                             newLine);
            string caption = "APPLICATION FAILED TO LAUNCH";

            if (IsLocalizationLoaded())
            {
                message = CreateLocalizedErrorMessage(errorCode);
                caption = CreateLocalizedErrorCaption();
            }

            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Unlike the prompt, this always uses the localized message, writing it to a console that
        /// is attached only for this call.
        /// </summary>
        public static void HandleExceptionToConsole(int errorCode)
        {
            string message = CreateLocalizedErrorMessage(errorCode);
            ConsoleManager.AttachConsole();
            Console.WriteLine(string.Empty);
            Console.Write(message);
            ConsoleManager.DetachConsole();
        }        

        /// <summary>
        /// Only thrown objects that are Exception instances are reported; anything else is ignored.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                HandleFatalExceptionWithPrompt(ex.HResult);
            }
        }        

        /// <summary>
        /// Tries, in order, an already loaded assembly with the exact full name, then this
        /// assembly's own .resources satellite, answered with the first loaded assembly. Next comes
        /// the embedded Localization.resources satellite chosen by culture, and otherwise an
        /// embedded resource named after this assembly plus the requested name plus .dll. Returns
        /// null when nothing matches.
        /// </summary>
        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            AppDomain currentDomain = (AppDomain)sender;
            IEnumerable<Assembly> matchingAssemblies = currentDomain.GetAssemblies().Where(a => a.FullName == args.Name);

            if (matchingAssemblies.Any())
            {
                return matchingAssemblies.FirstOrDefault();
            }

            AssemblyName requestedAssembly = new AssemblyName(args.Name);
            if (requestedAssembly.Name == $"{Assembly.GetExecutingAssembly().GetName().Name}.resources")
            {
                return currentDomain.GetAssemblies().FirstOrDefault();
            }

            string resourceName;
            if (requestedAssembly.Name == "Localization.resources")
            {
                resourceName = GetLocalizationResourcesAssemblyName(requestedAssembly);
            }
            else
            {
                // If this assembly is named Setup, for example, a request for Core looks for the
                // embedded resource Setup.Core.dll.
                resourceName = $"{Assembly.GetExecutingAssembly().GetName().Name}.{requestedAssembly.Name}.dll";

            }

            if (string.IsNullOrEmpty(resourceName))
            {
                return null;
            }

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    // The whole stream is read into memory and loaded from bytes, so the resulting
                    // assembly has no file location.
                    byte[] assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }

                return null;
            }
        }

        /// <summary>
        /// Chooses the culture suffix of the embedded localization satellite. Chinese always uses
        /// the parent culture's tag. Otherwise an exact culture-name match beats a two-letter
        /// language match, no, nb and nn fall back to no, and anything else uses en. With only fr
        /// embedded, for example, fr-CA resolves to fr.
        /// </summary>
        private static string GetLocalizationResourcesAssemblyName(AssemblyName assemblyNameObject)
        {
            List<string> prefixes = GetSupportedPrefixes();
            string assemblyLanguagePrefix = assemblyNameObject.CultureInfo.TwoLetterISOLanguageName;
            string assemblyCountryPrefix = assemblyNameObject.CultureInfo.Name;
            string prefix = "en";

            if (assemblyLanguagePrefix == "zh")
            {
                prefix = assemblyNameObject.CultureInfo.Parent.IetfLanguageTag;
            }
            else if (prefixes.Contains(assemblyCountryPrefix))
            {
                prefix = assemblyCountryPrefix;
            }
            else if (prefixes.Contains(assemblyLanguagePrefix))
            {
                prefix = assemblyLanguagePrefix;
            }
            else if (assemblyLanguagePrefix == "no" || assemblyLanguagePrefix == "nb" || assemblyLanguagePrefix == "nn")
            {
                prefix = "no";
            }

            return $"{Assembly.GetExecutingAssembly().GetName().Name}.Localization.resources.{prefix}.dll";
        }

        private static bool IsLocalizationLoaded()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName.StartsWith("Localization.resources"));
        }

        /// <summary>
        /// Collects the culture part of each embedded resource whose name matches
        /// &lt;assembly&gt;.Localization.resources.&lt;culture&gt;.dll; these are the cultures
        /// GetLocalizationResourcesAssemblyName can match exactly.
        /// </summary>
        private static List<string> GetSupportedPrefixes()
        {
            Regex prefix = new Regex($@"{Assembly.GetExecutingAssembly().GetName().Name}.Localization.resources.(.*).dll");
            string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            List<string> prefixes = new List<string>();

            foreach (var resource in resources)
            {
                var match = prefix.Match(resource);

                if (match.Success)
                {
                    prefixes.Add(match.Groups[1].Value);
                }
            }

            return prefixes;
        }

        private static string CreateLocalizedErrorMessage(int errorCode)
        {
            return string.Format(Resources.ERROR_FATAL_GENERIC, errorCode);
        }

        private static string CreateLocalizedErrorCaption()
        {
            return Resources.APP_FAILED_CAPTION;
        }

        // this simpler read-only parsing method is here in case of fatal error in initialization with different culture...
        private static bool IsSilent(string[] args)
        {
            return args.Any(x =>
            {
                if (!string.IsNullOrEmpty(x) && x.Length >= 2)
                {
                    if (x[0] == '-' || x[0] == '/')
                    {
                        string value = x.ToLower();

                        if (x[0] == '-' && x[1] == '-')
                        {
                            value = value.Remove(0, 2);
                        }
                        else
                        {
                            value = value.Remove(0, 1);
                        }

                        return value == "s" || value == "silent" || value == "help" || value == "?";
                    }
                }

                return false;
            });
        }
        /// <summary>
        /// Passed to SetDefaultDllDirectories at startup so that native DLLs are searched for only
        /// in System32.
        /// </summary>
        private const int LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800;
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern bool SetDefaultDllDirectories(int directoryFlags);
    }
}
