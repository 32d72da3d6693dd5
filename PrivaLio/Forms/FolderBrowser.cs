using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>
    /// Options of the shell's folder browser (BIF_*). Each has the Windows name and a short one.
    /// </summary>
    [Flags]
    public enum BrowseFlags
    {
        BIF_SHAREABLE = 0x8000,
        Shareable = BIF_SHAREABLE
    }

    /// <summary>
    /// Shell folders the browser can start from (CSIDL_*), under both names.
    /// </summary>
    public enum CsIdl
    {
        CSIDL_NETWORK = 0x12,
        Network = CSIDL_NETWORK
    }

    /// <summary>
    /// The shell's folder browser (shell32 SHBrowseForFolder): the user picks a folder, or with
    /// Shareable a network share, below the given root; DirectoryPath is its path.
    /// </summary>
    public class FolderBrowser
    {
        public string Title = string.Empty;
        public BrowseFlags Flags;
        public string DirectoryPath = string.Empty;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public int ulFlags;
            public IntPtr lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO info);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder path);

        [DllImport("shell32")]
        private static extern int SHGetSpecialFolderLocation(IntPtr owner, int folder, out IntPtr pidl);

        public DialogResult ShowDialog(IWin32Window owner, CsIdl root)
        {
            IntPtr rootPidl;
            IntPtr owning = owner == null ? IntPtr.Zero : owner.Handle;
            Marshal.ThrowExceptionForHR(SHGetSpecialFolderLocation(owning, (int)root, out rootPidl));
            IntPtr displayName = Marshal.AllocHGlobal(260 * 2);
            try
            {
                BROWSEINFO info = new BROWSEINFO { hwndOwner = owning, pidlRoot = rootPidl, pszDisplayName = displayName, lpszTitle = Title, ulFlags = (int)Flags };
                IntPtr chosen = SHBrowseForFolder(ref info);
                if (chosen == IntPtr.Zero)
                    return DialogResult.Cancel;
                StringBuilder path = new StringBuilder(260);
                DirectoryPath = SHGetPathFromIDList(chosen, path) ? path.ToString() : string.Empty;
                Marshal.FreeCoTaskMem(chosen);
                return DialogResult.OK;
            }
            finally
            {
                Marshal.FreeHGlobal(displayName);
                Marshal.FreeCoTaskMem(rootPidl);
            }
        }
    }
}
