// Stand-in for the Windows pipe security (System.IO.Pipes.PipeSecurity, PipeAccessRule, NamedPipeServerStreamAcl),
// compiled only where the build is not on Windows. The access rules carry nothing; the pipe is a plain
// NamedPipeServerStream, which .NET serves on Linux as a Unix domain socket.
using System.Security.AccessControl;
using System.Security.Principal;

namespace System.IO.Pipes;

/// <summary>
/// Stand-in for a pipe's access rules; it carries nothing.
/// </summary>
internal sealed class PipeSecurity
{
    /// <summary>
    /// Does nothing.
    /// </summary>
    public void AddAccessRule(PipeAccessRule rule)
    {
    }
}

/// <summary>
/// Stand-in for a pipe access rule; it carries nothing.
/// </summary>
internal sealed class PipeAccessRule
{
    /// <summary>
    /// Takes the rule's parts and keeps none.
    /// </summary>
    public PipeAccessRule(SecurityIdentifier identity, PipeAccessRights rights, AccessControlType type)
    {
    }
}

/// <summary>
/// Stand-in for the creation of a named pipe with access rules.
/// </summary>
internal static class NamedPipeServerStreamAcl
{
    /// <summary>
    /// Opens a plain named pipe server with the same name and options.
    /// </summary>
    public static NamedPipeServerStream Create(string pipeName, PipeDirection direction, int maxNumberOfServerInstances,
        PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize, PipeSecurity? pipeSecurity)
        => new(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize, outBufferSize);
}
