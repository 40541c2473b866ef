// Stand-in for DISM, Windows' image servicing API: mounts are kept in memory and committed
// drivers are recorded per image in the host stand-in (WindowsHost).
using System;
using System.Collections.Generic;
using System.IO;
using SetupCore.Interfaces.Dism;

namespace SetupCore.Dism
{
    public class DismApi : IDismApi
    {
        private static readonly Dictionary<string, KeyValuePair<string, List<string>>> Mounts = new Dictionary<string, KeyValuePair<string, List<string>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The index is ignored and nothing is written to mountPath in this stub, unlike DISM,
        /// which mounts the image at that index of the file into that folder.
        /// </summary>
        public void MountImage(string imageFilePath, int imageIndex, string mountPath)
        {
            if (!File.Exists(imageFilePath))
            {
                throw new FileNotFoundException("Image not found", imageFilePath);
            }

            Mounts.Add(mountPath, new KeyValuePair<string, List<string>>(imageFilePath, new List<string>()));
        }

        public void AddDriver(string mountPath, string driverPath)
        {
            if (!File.Exists(driverPath))
            {
                throw new FileNotFoundException("Driver not found", driverPath);
            }

            Mounted(mountPath).Value.Add(driverPath);
        }

        public void UnmountImage(string mountPath, bool commitChanges)
        {
            var mount = Mounted(mountPath);
            if (commitChanges)
            {
                if (!WindowsHost.ImageDrivers.ContainsKey(mount.Key))
                {
                    WindowsHost.ImageDrivers[mount.Key] = new List<string>();
                }

                WindowsHost.ImageDrivers[mount.Key].AddRange(mount.Value);
            }

            Mounts.Remove(mountPath);
        }

        private static KeyValuePair<string, List<string>> Mounted(string mountPath)
        {
            if (!Mounts.TryGetValue(mountPath, out var mount))
            {
                throw new InvalidOperationException($"No image mounted at {mountPath}");
            }

            return mount;
        }
    }
}
