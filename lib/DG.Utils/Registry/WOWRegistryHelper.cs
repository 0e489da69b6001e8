using Microsoft.Win32;

namespace DG.Utils.Registry
{
    public static class WOWRegistryHelper
    {
        /// <summary>Opens path under root, in the 32-bit view for HKEY_LOCAL_MACHINE; null when absent.</summary>
        public static RegistryKey openSubKey(RegistryKey root, string path)
        {
            if (root.Name == Microsoft.Win32.Registry.LocalMachine.Name)
            {
                using (RegistryKey view = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    return view.OpenSubKey(path);
            }
            return root.OpenSubKey(path);
        }
    }
}
