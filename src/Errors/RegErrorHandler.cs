using Microsoft.Win32;

namespace Errors
{
    /// <summary>
    /// Writes the message into the registry under HKEY_LOCAL_MACHINE\SOFTWARE: the path up to its
    /// last backslash names the key, its last part the value.
    /// </summary>
    public class RegErrorHandler : IErrorHandler
    {
        private readonly string keyPath;
        private readonly string valueName;

        public RegErrorHandler(string path)
        {
            int last = path.LastIndexOf('\\');
            this.keyPath = @"SOFTWARE\" + path.Substring(0, last);
            this.valueName = path.Substring(last + 1);
        }

        public void HandleError(string message)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(this.keyPath))
            {
                key.SetValue(this.valueName, message);
            }
        }
    }
}
