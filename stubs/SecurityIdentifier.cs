// Stand-in for the Windows security identifier (System.Security.Principal.SecurityIdentifier),
// compiled only where the build is not on Windows. It carries nothing.
namespace System.Security.Principal;

/// <summary>
/// Stand-in for a security identifier.
/// </summary>
internal sealed class SecurityIdentifier
{
    /// <summary>
    /// Takes a well-known identifier and keeps nothing of it.
    /// </summary>
    public SecurityIdentifier(WellKnownSidType sidType, SecurityIdentifier? domainSid)
    {
    }
}
