// Stand-in for the Windows registry (Microsoft.Win32.Registry, RegistryKey, RegistrySecurity, RegistryAccessRule),
// compiled only where the build is not on Windows. A key is a folder and each value a text file named after it,
// holding exactly the value's text, under Registry/HKEY_LOCAL_MACHINE in the common application data folder.
using System.Security.AccessControl;

namespace Microsoft.Win32
{
    /// <summary>
    /// Stand-in for the registry's root keys.
    /// </summary>
    internal static class Registry
    {
        /// <summary>
        /// HKEY_LOCAL_MACHINE, a folder under the common application data folder.
        /// </summary>
        public static readonly RegistryKey LocalMachine = new(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Registry", "HKEY_LOCAL_MACHINE"));
    }

    /// <summary>
    /// Stand-in for a registry key: a folder whose values are text files.
    /// </summary>
    internal sealed class RegistryKey : IDisposable
    {
        private readonly string _folderPath;

        /// <summary>
        /// Opens the key kept in the given folder.
        /// </summary>
        public RegistryKey(string folderPath) => _folderPath = folderPath;

        private string SubKeyPath(string name) => Path.Combine([_folderPath, .. name.Split('\\')]);

        /// <summary>
        /// Opens a sub-key, or gives null where it is absent.
        /// </summary>
        public RegistryKey? OpenSubKey(string name) => Directory.Exists(SubKeyPath(name)) ? new RegistryKey(SubKeyPath(name)) : null;

        /// <summary>
        /// Opens a sub-key, creating it where it is absent.
        /// </summary>
        public RegistryKey CreateSubKey(string name) => new(Directory.CreateDirectory(SubKeyPath(name)).FullName);

        /// <summary>
        /// Gives a value's text, or null where it is absent.
        /// </summary>
        public object? GetValue(string name)
        {
            string valuePath = Path.Combine(_folderPath, name);
            return File.Exists(valuePath) ? File.ReadAllText(valuePath) : null;
        }

        /// <summary>
        /// Writes a value's text.
        /// </summary>
        public void SetValue(string name, object value) => File.WriteAllText(Path.Combine(_folderPath, name), value.ToString());

        /// <summary>
        /// Lists the names of the sub-keys.
        /// </summary>
        public string[] GetSubKeyNames() => Directory.GetDirectories(_folderPath).Select(Path.GetFileName).ToArray()!;

        /// <summary>
        /// Does nothing: the stand-in keeps no access rules.
        /// </summary>
        public void SetAccessControl(RegistrySecurity registrySecurity)
        {
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }
    }
}

namespace System.Security.AccessControl
{
    using System.Security.Principal;

    /// <summary>
    /// Stand-in for a registry key's access rules; it carries nothing.
    /// </summary>
    internal sealed class RegistrySecurity
    {
        /// <summary>
        /// Does nothing.
        /// </summary>
        public void AddAccessRule(RegistryAccessRule rule)
        {
        }
    }

    /// <summary>
    /// Stand-in for a registry access rule; it carries nothing.
    /// </summary>
    internal sealed class RegistryAccessRule
    {
        /// <summary>
        /// Takes the rule's parts and keeps none.
        /// </summary>
        public RegistryAccessRule(SecurityIdentifier identity, RegistryRights registryRights, InheritanceFlags inheritanceFlags,
            PropagationFlags propagationFlags, AccessControlType type)
        {
        }
    }
}
