
/*
 * Interfaces the setup uses for path, directory and file calls, a system restart and named global
 * atoms; IFileSystem groups the three file system parts behind one object.
 */
namespace SetupCore.Interfaces.SystemApi
{
    public interface IFileSystem
    {
        IPath Path { get; }

        IDirectory Directory { get; }

        IFile File { get; }
    }

    public interface IPath
    {
        string Combine(params string[] paths);

        string GetDirectoryName(string path);

        string GetFileName(string path);

        string GetExtension(string path);

        string GetFullPath(string path);

        string GetPathRoot(string path);

        string GetTempPath();
    }

    public interface IDirectory
    {
        bool Exists(string path);

        void CreateDirectory(string path);

        void Delete(string path, bool recursive);

        string[] GetFiles(string path);
    }

    public interface IFile
    {
        bool Exists(string path);

        void Copy(string sourceFileName, string destFileName, bool overwrite);

        void Move(string sourceFileName, string destFileName);

        void Delete(string path);

        /// <summary>
        /// Implemented with FileInfo.Length, so the result is in bytes; Logger checks Exists before
        /// calling it.
        /// </summary>
        long GetLength(string path);

        string[] ReadAllLines(string path);

        void AppendAllText(string path, string contents);

        /// <summary>
        /// Implemented with ZipFile.ExtractToDirectory, which throws when a file it would write
        /// already exists in the destination.
        /// </summary>
        void ExtractFromZip(string zipFilePath, string destinationDirectory);
    }

    public interface ISystemRestartApi
    {
        /// <summary>
        /// SystemRestartApi throws SetupException with SystemRestart_Failed when the reboot call
        /// returns nonzero.
        /// </summary>
        void Restart();
    }

    public interface IGlobalAtomApi
    {
        /// <summary>
        /// RebootPendingApi uses Exists and Add with one fixed name to keep its flag for the
        /// Windows session.
        /// </summary>
        bool Exists(string name);

        void Add(string name);
    }

    public interface IRegistryApi
    {
    }

    public interface IServiceController
    {
    }
}
