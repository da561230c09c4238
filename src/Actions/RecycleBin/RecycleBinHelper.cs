using System;
using System.Runtime.InteropServices;

namespace FileJugglerCore.Actions.RecycleBin
{
    /// <summary>
    /// Sends files to the recycle bin through the Windows shell's SHFileOperation.
    /// </summary>
    public static class RecycleBinHelper
    {
        [Flags]
        public enum FileOperationFlags : ushort
        {
            FOF_SILENT = 0x0004,
            FOF_NOCONFIRMATION = 0x0010,
            FOF_ALLOWUNDO = 0x0040,
            FOF_NOERRORUI = 0x0400,
            FOF_WANTNUKEWARNING = 0x4000
        }

        private const uint FO_DELETE = 0x0003;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public FileOperationFlags fFlags;
            [MarshalAs(UnmanagedType.Bool)] public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT fileOp);

        /// <summary>
        /// Deletes the file with undo allowed, which puts it in the recycle bin. True when the
        /// shell reports success.
        /// </summary>
        public static bool Send(string path, FileOperationFlags flags)
        {
            var fileOp = new SHFILEOPSTRUCT
            {
                wFunc = FO_DELETE,
                // The shell reads a list of paths ended by an empty one.
                pFrom = path + '\0' + '\0',
                fFlags = FileOperationFlags.FOF_ALLOWUNDO | flags
            };
            return SHFileOperation(ref fileOp) == 0 && !fileOp.fAnyOperationsAborted;
        }
    }
}
