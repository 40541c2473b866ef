/*
 * Passes the setup's path, directory, file and zip calls straight to System.IO. One object
 * implements all four interfaces explicitly, and its Path, Directory and File properties each
 * return the object itself, so callers reach every method through those properties.
 */
using System.IO;
using System.IO.Compression;
using SetupCore.Interfaces.SystemApi;

namespace SetupCore.SystemApi
{
    /// <summary>
    /// The file system calls of the setup, through System.IO.
    /// </summary>
    public class FileSystem : IFileSystem, IPath, IDirectory, IFile
    {
        /// <summary>
        /// The methods below are explicit implementations, so they are reachable only through these
        /// interface-typed properties, not on a FileSystem variable.
        /// </summary>
        public IPath Path => this;

        public IDirectory Directory => this;

        public IFile File => this;

        string IPath.Combine(params string[] paths) => System.IO.Path.Combine(paths);

        string IPath.GetDirectoryName(string path) => System.IO.Path.GetDirectoryName(path);

        string IPath.GetFileName(string path) => System.IO.Path.GetFileName(path);

        string IPath.GetExtension(string path) => System.IO.Path.GetExtension(path);

        string IPath.GetFullPath(string path) => System.IO.Path.GetFullPath(path);

        string IPath.GetPathRoot(string path) => System.IO.Path.GetPathRoot(path);

        string IPath.GetTempPath() => System.IO.Path.GetTempPath();

        bool IDirectory.Exists(string path) => System.IO.Directory.Exists(path);

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists, so
        /// SecureDirectory can be given an existing path.
        /// </summary>
        void IDirectory.CreateDirectory(string path) => System.IO.Directory.CreateDirectory(path);

        /// <summary>
        /// With recursive false, Directory.Delete throws when the folder is not empty.
        /// </summary>
        void IDirectory.Delete(string path, bool recursive) => System.IO.Directory.Delete(path, recursive);

        string[] IDirectory.GetFiles(string path) => System.IO.Directory.GetFiles(path);

        bool IFile.Exists(string path) => System.IO.File.Exists(path);

        void IFile.Copy(string sourceFileName, string destFileName, bool overwrite) => System.IO.File.Copy(sourceFileName, destFileName, overwrite);

        /// <summary>
        /// File.Move throws when the destination exists, which is why Logger deletes an old archive
        /// before moving the log.
        /// </summary>
        void IFile.Move(string sourceFileName, string destFileName) => System.IO.File.Move(sourceFileName, destFileName);

        void IFile.Delete(string path) => System.IO.File.Delete(path);

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException for a missing file.
        /// </summary>
        long IFile.GetLength(string path) => new FileInfo(path).Length;

        string[] IFile.ReadAllLines(string path) => System.IO.File.ReadAllLines(path);

        /// <summary>
        /// File.AppendAllText creates a missing file; SecureFile relies on this to create an empty
        /// file, and Logger to begin a new log after archiving.
        /// </summary>
        void IFile.AppendAllText(string path, string contents) => System.IO.File.AppendAllText(path, contents);

        void IFile.ExtractFromZip(string zipFilePath, string destinationDirectory) => ZipFile.ExtractToDirectory(zipFilePath, destinationDirectory);
    }
}
