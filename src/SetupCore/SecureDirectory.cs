using SetupCore.Interfaces;
using SetupCore.Interfaces.SystemApi;

namespace SetupCore
{
    /// <summary>
    /// A folder created for the setup: the given one, or a new one under the temp folder.
    /// Disposing removes it with its contents.
    /// </summary>
    public class SecureDirectory : ISecureDirectory
    {
        private readonly IFileSystem _fileSystem;

        public SecureDirectory(IFileSystem fileSystem, string path = null)
        {
            _fileSystem = fileSystem;
            SecurePath = path ?? _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            _fileSystem.Directory.CreateDirectory(SecurePath);
        }

        public string SecurePath { get; }

        public void Dispose()
        {
            if (_fileSystem.Directory.Exists(SecurePath))
            {
                _fileSystem.Directory.Delete(SecurePath, true);
            }
        }
    }
}
