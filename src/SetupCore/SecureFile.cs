using SetupCore.Interfaces.SystemApi;

namespace SetupCore
{
    /// <summary>
    /// A file the setup writes to; it is created empty when missing.
    /// </summary>
    public class SecureFile
    {
        public SecureFile(IFileSystem fileSystem, string path)
        {
            SecurePath = path;
            if (!fileSystem.File.Exists(path))
            {
                fileSystem.File.AppendAllText(path, string.Empty);
            }
        }

        public string SecurePath { get; }
    }
}
