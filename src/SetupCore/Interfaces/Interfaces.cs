using System;

namespace SetupCore.Interfaces
{
    /// <summary>
    /// A folder the setup owns while it runs; disposing it removes the folder.
    /// </summary>
    public interface ISecureDirectory : IDisposable
    {
        string SecurePath { get; }
    }

    /// <summary>
    /// Whether a reboot is pending, kept for the whole Windows session.
    /// </summary>
    public interface IRebootPendingApi
    {
        bool IsRebootPending { get; set; }
    }
}
