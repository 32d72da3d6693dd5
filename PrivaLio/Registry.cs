using Microsoft.Win32;

namespace PrivaLio
{
    /// <summary>
    /// One opened registry key under a root (HKLM, HKCU, ...), for reading or, with writable set,
    /// for writing. RegistryKey is null when the key is missing or can't be opened.
    /// </summary>
    public class Registry
    {
        private RegistryKey registryKey;

        public Registry(string path, RegistryKey root, bool writable)
        {
            try
            {
                registryKey = root.OpenSubKey(path, writable);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.TraceWarning("Registry: cannot open " + root.Name + "\\" + path + ": " + e.Message);
            }
        }

        public RegistryKey RegistryKey
        {
            get { return registryKey; }
        }

        public void SetValue(string name, object value, RegistryValueKind kind)
        {
            registryKey.SetValue(name, value, kind);
        }

        public void Close()
        {
            if (registryKey != null)
                registryKey.Close();
            registryKey = null;
        }
    }
}
