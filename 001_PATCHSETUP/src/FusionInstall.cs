/*
 * Wraps the Fusion assembly-cache interface: each helper obtains an IAssemblyCache through
 * CreateAssemblyCache and, only when that returns HRESULT 0, installs or uninstalls the named
 * assembly. The returned HRESULT is the creation failure or else the operation's own.
 */
using System;
using System.Runtime.InteropServices;

namespace Patch_Setup
{
    public class FusionInstall
    {
        #region GAC APIs

        [DllImport(@"Fusion.dll", CharSet = CharSet.Auto)]
        internal static extern int CreateAssemblyCache(out IAssemblyCache ppAsmCache, uint dwReserved);

        internal static int AddAssemblyToCache(string assembly)
        {
            IAssemblyCache ac = null;
            int hr;
            
            hr = CreateAssemblyCache(out ac, 0);
            if (hr == 0)
            {
                hr = ac.InstallAssembly(0, assembly, IntPtr.Zero);
            }

            return hr;
        }

        internal static int RemoveAssemblyFromCache(string assembly)
        {
            IAssemblyCache ac = null;
            uint disp = 0;
            int hr;

            hr = CreateAssemblyCache(out ac, 0);
            if (hr == 0)
            {
                // disp receives the uninstall disposition, which is then discarded.
                hr = ac.UninstallAssembly(0, assembly, IntPtr.Zero, out disp);
            }

            return hr;
        }

        #endregion GAC APIs
    }
}
