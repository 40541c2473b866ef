// Stand-in for Windows' AppX deployment (PackageManager): reads the identity from the package's
// AppxManifest.xml and keeps the installed and provisioned packages in the host stand-in
// (WindowsHost).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using SetupCore.Interfaces.App;
using SetupCore.Interfaces.Logging;

namespace SetupCore.App
{
    public class AppInstaller : IAppInstaller
    {
        private const string ToolkitPackagePrefix = "LanberoSynergyToolkit";
        private readonly ILogger _logger;

        public AppInstaller(ILogger logger)
        {
            _logger = logger;
        }

        public IEnumerable<string> GetOldToolkitAppsExcluding(string packageFamilyName)
        {
            return WindowsHost.Packages.Where(p => p.Key.StartsWith(ToolkitPackagePrefix, StringComparison.OrdinalIgnoreCase) && !p.Value.Equals(packageFamilyName, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Key).ToList();
        }

        public Task<bool> UninstallAppAsync(string packageFullName)
        {
            _logger.Info($"Removing package {packageFullName}");
            WindowsHost.ProvisionedPackages.Remove(packageFullName);
            return Task.FromResult(WindowsHost.Packages.Remove(packageFullName));
        }

        public Task<bool> InstallAppAsync(string msixPath)
        {
            return Task.Run(() =>
            {
                try
                {
                    XElement identity;
                    using (var package = Package.Open(msixPath, FileMode.Open, FileAccess.Read))
                    using (var manifest = package.GetPart(new Uri("/AppxManifest.xml", UriKind.Relative)).GetStream())
                    {
                        identity = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "Identity");
                    }

                    var name = (string)identity.Attribute("Name");
                    var family = name + "_" + PublisherId((string)identity.Attribute("Publisher"));
                    // A newer version replaces the installed one of its family.
                    foreach (var installed in WindowsHost.Packages.Where(p => p.Value == family).Select(p => p.Key).ToList())
                    {
                        // Any installed package of the family is dropped whatever its version.
                        // Windows refuses to install over a higher version unless told to force
                        // it.
                        WindowsHost.Packages.Remove(installed);
                    }

                    // The stub always writes x64 and an empty resource ID. Windows builds the full
                    // name from the manifest's architecture and resource ID.
                    WindowsHost.Packages[$"{name}_{(string)identity.Attribute("Version")}_x64__{family.Split('_')[1]}"] = family;
                    return true;
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Installing {msixPath} failed");
                    return false;
                }
            });
        }

        public Task ProvisionAppAsync(string packageName, Version version)
        {
            var fullName = WindowsHost.Packages.Keys.FirstOrDefault(p => p.StartsWith($"{packageName}_{version}_", StringComparison.OrdinalIgnoreCase));
            if (fullName == null)
            {
                throw new InvalidOperationException($"Package {packageName} {version} is not installed");
            }

            WindowsHost.ProvisionedPackages.Add(fullName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The publisher ID of a package family: the first 8 bytes of the SHA-256 of the UTF-16
        /// publisher, in base32.
        /// </summary>
        private static string PublisherId(string publisher)
        {
            using (var sha = SHA256.Create())
            {
                var bits = string.Concat(sha.ComputeHash(Encoding.Unicode.GetBytes(publisher)).Take(8).Select(b => Convert.ToString(b, 2).PadLeft(8, '0'))) + "0";
                return string.Concat(Enumerable.Range(0, 13).Select(i => "0123456789abcdefghjkmnpqrstvwxyz"[Convert.ToInt32(bits.Substring(i * 5, 5), 2)]));
            }
        }
    }
}
