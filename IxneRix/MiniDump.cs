using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace IxneRix
{
    /// <summary>
    /// Writes a minidump of the current process with dbghelp.dll.
    /// </summary>
    public static class MiniDump
    {
        public enum MiniDumpType : uint
        {
            Normal = 0x00000000,
        }

        // MINIDUMP_EXCEPTION_INFORMATION; dbghelp.h packs it to 4 bytes.
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MiniDumpExceptionInformation
        {
            public uint ThreadId;
            public IntPtr ExceptionPointers;
            public int ClientPointers;
        }

        [DllImport("dbghelp.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeFileHandle hFile,
            MiniDumpType dumpType, ref MiniDumpExceptionInformation exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        [DllImport("dbghelp.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeFileHandle hFile,
            MiniDumpType dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        /// <summary>
        /// Writes the dump to path (overwriting it). Returns false if anything fails.
        /// </summary>
        public static bool TryDump(string path, MiniDumpType type)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
                using (Process process = Process.GetCurrentProcess())
                {
                    IntPtr exceptionPointers = Marshal.GetExceptionPointers();
                    if (exceptionPointers != IntPtr.Zero)
                    {
                        MiniDumpExceptionInformation info = new MiniDumpExceptionInformation();
                        info.ThreadId = GetCurrentThreadId();
                        info.ExceptionPointers = exceptionPointers;
                        info.ClientPointers = 0;
                        return MiniDumpWriteDump(process.Handle, (uint)process.Id, fs.SafeFileHandle, type,
                            ref info, IntPtr.Zero, IntPtr.Zero);
                    }
                    return MiniDumpWriteDump(process.Handle, (uint)process.Id, fs.SafeFileHandle, type,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
