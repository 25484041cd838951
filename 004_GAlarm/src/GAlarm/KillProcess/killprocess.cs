/*
 * Finds processes by executable name through a Toolhelp process snapshot, calling toolhelp.dll and
 * coredll.dll through P/Invoke. Kill and IsRunning each take a snapshot, walk it with
 * Process32First and Process32Next into one reusable byte buffer, parse each entry into
 * PROCESSENTRY32 from fixed byte offsets, and compare names case-insensitively. Each of them
 * closes the snapshot on every return path. Kill opens and terminates only the first matching
 * process; IsRunning only reports whether a match exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace GAlarm.KillProcess
{
    class KillProcess
    {
        #region "Win32 dll calls and constants"
        /// <summary>
        /// Access mask requested when opening a matched process before terminating it.
        /// </summary>
        private const UInt32 PROCESS_ALL_ACCESS = 0x1F0FFF;
        [Flags]
        public enum SnapshotFlags : uint
        {
            TH32CS_INHERIT = 0x80000000, //Specify this flag if the handle should be inheritable by child processes 
            /// <summary>
            /// Combines the five snapshot bits: 0x1 | 0x8 | 0x10 | 0x2 | 0x4 = 0x1F.
            /// </summary>
            TH32CS_SNAPALL = TH32CS_SNAPHEAPLIST | TH32CS_SNAPMODULE | TH32CS_SNAPMODULE32 | TH32CS_SNAPPROCESS | TH32CS_SNAPTHREAD,
            TH32CS_SNAPHEAPLIST = 0x00000001,
            TH32CS_SNAPMODULE = 0x00000008,
            TH32CS_SNAPMODULE32 = 0x00000010,
            TH32CS_SNAPPROCESS = 0x00000002,
            TH32CS_SNAPTHREAD = 0x00000004,
            TH32CS_SNAPNOHEAPS = 0x40000000 //Excludes the heaps of the process 
        }

        [DllImport("toolhelp.dll", SetLastError = true)]
        static extern IntPtr CreateToolhelp32Snapshot(SnapshotFlags dwFlags, UInt32 processid);

        [DllImport("Toolhelp.dll", SetLastError = true)]
        public static extern bool CloseToolhelp32Snapshot(IntPtr hSnapshot);

        [DllImport("coredll.dll")]
        private static extern IntPtr OpenProcess(UInt32 flags, bool fInherit, UInt32 PID);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hHandle);

        /// <summary>
        /// Entries travel as raw byte arrays instead of marshaled structs; the buffer must carry
        /// its size in its first four bytes, which ToByteArray writes.
        /// </summary>
        [DllImport("toolhelp.dll", SetLastError = true)]
        internal static extern int Process32First(IntPtr handle, byte[] pe);

        [DllImport("toolhelp.dll", SetLastError = true)]
        internal static extern int Process32Next(IntPtr handle, byte[] pe);

        [DllImport("coredll", SetLastError = true)]
        internal static extern UInt32 GetWindowThreadProcessId(IntPtr hwnd,
            out UInt32 lpdwProcessId);

        [DllImport("CoreDLL.dll", SetLastError = true)]
        private static extern bool GetExitCodeProcess(IntPtr Handle,
           out IntPtr Wait);

        [DllImport("CoreDll.dll", SetLastError = true)]
        private static extern int TerminateProcess(IntPtr processIdOrHandle, IntPtr exitCode);

        #endregion

        #region "Structures"
        /// <summary>
        /// Managed view of a process entry, decoded from a 564-byte buffer by the offsets below.
        /// </summary>
        public class PROCESSENTRY32
        {
            private const int SizeOffset = 0;
            private const int UsageOffset = 4;
            private const int ProcessIDOffset = 8;
            private const int DefaultHeapIDOffset = 12;
            private const int ModuleIDOffset = 16;
            private const int ThreadsOffset = 20;
            private const int ParentProcessIDOffset = 24;
            private const int PriClassBaseOffset = 28;
            private const int dwFlagsOffset = 32;
            /// <summary>
            /// The executable name starts at 36 and spans MAX_PATH UTF-16 characters, that is 520
            /// bytes, so the next field lands at 36 + 520 = 556.
            /// </summary>
            private const int ExeFileOffset = 36;
            private const int MemoryBaseOffset = 556;
            private const int AccessKeyOffset = 560;
            /// <summary>
            /// Total buffer length: 556 plus the two trailing 4-byte fields.
            /// </summary>
            private const int Size = 564;

            private const int MAX_PATH = 260;

            public UInt32 dwSize;
            public UInt32 cntUsage;
            public UInt32 th32ProcessID;
            public UInt32 th32DefaultHeapID;
            public UInt32 th32ModuleID;
            public UInt32 cntThreads;
            public UInt32 th32ParentProcessID;
            /// <summary>
            /// Declared as 64 bits but filled from a 4-byte read at offset 28.
            /// </summary>
            public Int64 pcPriClassBase;
            public UInt32 dwFlags;
            public string szExeFile;
            public UInt32 th32MemoryBase;
            public UInt32 th32AccessKey;

            public PROCESSENTRY32() { }

            /// <summary>
            /// Decodes every field from the buffer; it must be at least 564 bytes long or
            /// BitConverter throws.
            /// </summary>
            public PROCESSENTRY32(byte[] aData)
            {
                dwSize = Util.GetUInt(aData, 0);
                cntUsage = Util.GetUInt(aData, 4);
                th32ProcessID = Util.GetUInt(aData, 8);
                th32DefaultHeapID = Util.GetUInt(aData, DefaultHeapIDOffset);
                th32ModuleID = Util.GetUInt(aData, ModuleIDOffset);
                cntThreads = Util.GetUInt(aData, ThreadsOffset);
                th32ParentProcessID = Util.GetUInt(aData, ParentProcessIDOffset);
                pcPriClassBase = Util.GetUInt(aData, PriClassBaseOffset);
                dwFlags = Util.GetUInt(aData, dwFlagsOffset);
                // Trimming trailing '\0' removes the zero padding, so "app.exe" followed by zeros
                // in the 520-byte field becomes "app.exe".
                szExeFile = Util.GetString(aData, ExeFileOffset, MAX_PATH * 2).TrimEnd(new char[1]);
                th32MemoryBase = Util.GetUInt(aData, MemoryBaseOffset);
                th32AccessKey = Util.GetUInt(aData, AccessKeyOffset);
            }

            public byte[] ToByteArray()
            {
                // Only the size field is written and the rest stays zero; this tells
                // Process32First how large the buffer is.
                byte[] aData = new byte[Size];
                Util.SetUInt(aData, SizeOffset, Size);
                return aData;
            }

            #region public properties (mostly more readable wrappers)
            public string ExeFile
            {
                get
                {
                    return szExeFile;
                }
            }

            /// <summary>
            /// Exposes the 32-bit process id widened to UInt64.
            /// </summary>
            public UInt64 ProcessID
            {
                get
                {
                    return th32ProcessID;
                }
            }

            public UInt32 BaseAddress
            {
                get
                {
                    return th32MemoryBase;
                }
            }

            public UInt64 ThreadCount
            {
                get
                {
                    return cntThreads;
                }
            }
            #endregion 
        }
        #endregion

        #region "Utility methods"
        internal class Util
        {
            /// <summary>
            /// Reads four bytes in machine byte order and throws if fewer than four remain after
            /// Offset.
            /// </summary>
            internal static UInt32 GetUInt(byte[] aData, int Offset)
            {
                return BitConverter.ToUInt32(aData, Offset);
            }

            /// <summary>
            /// Writes all four bytes of the int at Offset, overwriting whatever was there.
            /// </summary>
            internal static void SetUInt(byte[] aData, int Offset, int Value)
            {
                byte[] aValue = BitConverter.GetBytes(Value);
                Buffer.BlockCopy(aValue, 0, aData, Offset, aValue.Length);
            }

            internal static string GetString(byte[] aData, int Offset, int Length)
            {
                // Decodes UTF-16 little-endian, two bytes per character, so Length is in bytes.
                string str = System.Text.Encoding.Unicode.GetString(aData, Offset, Length);
                return str;
            }
        }
        #endregion

        #region Kill methods
        /// <summary>
        /// Terminates only the first process whose executable name matches; other instances with
        /// the same name keep running.
        /// </summary>
        public static void Kill(string pName)
        {
            //Use TH32CS_SNAPNOHEAPS Or CreateToolhelp32Snapshot() Fails with Error 998 Process Is Already Being Debugged 
            IntPtr hSnapShot = CreateToolhelp32Snapshot(SnapshotFlags.TH32CS_SNAPPROCESS | SnapshotFlags.TH32CS_SNAPNOHEAPS, 0);

            //Get the first process info.
            PROCESSENTRY32 uProcess = new PROCESSENTRY32();
            PROCESSENTRY32 uProcess2;
            byte[] psObject = uProcess.ToByteArray();
            uProcess2 = new PROCESSENTRY32(psObject);

            // Process32First and Process32Next fill psObject in place; enumeration continues only
            // while they return 1, and each pass re-parses the same buffer.
            int retval = Process32First(hSnapShot, psObject);
            while (retval == 1)
            {
                uProcess2 = new PROCESSENTRY32(psObject);

                // Whole-name equality after lowercasing both sides, so "App.EXE" matches "app.exe"
                // but a full path or a partial name does not.
                if (uProcess2.szExeFile.ToLower() == pName.ToLower())
                {
                    IntPtr ProcHandle = OpenProcess(PROCESS_ALL_ACCESS, false, uProcess2.th32ProcessID);
                    IntPtr ExitCode;
                    // Whatever GetExitCodeProcess returns is passed on as the exit code for
                    // TerminateProcess.
                    GetExitCodeProcess(ProcHandle, out ExitCode);
                    TerminateProcess(ProcHandle, ExitCode);
                    // The process handle is closed before the snapshot, and the method returns
                    // without visiting the remaining entries.
                    CloseHandle(ProcHandle);
                    CloseToolhelp32Snapshot(hSnapShot);
                    return;
                }
                //goto next process
                retval = Process32Next(hSnapShot, psObject);
            }
            CloseToolhelp32Snapshot(hSnapShot);
        }

        /// <summary>
        /// Walks the snapshot exactly as Kill does, but never opens the process it finds.
        /// </summary>
        public static bool IsRunning(string pName)
        {
            //Use TH32CS_SNAPNOHEAPS Or CreateToolhelp32Snapshot() Fails with Error 998 Process Is Already Being Debugged 
            IntPtr hSnapShot = CreateToolhelp32Snapshot(SnapshotFlags.TH32CS_SNAPPROCESS | SnapshotFlags.TH32CS_SNAPNOHEAPS, 0);

            //Get the first process info.
            PROCESSENTRY32 uProcess = new PROCESSENTRY32();
            PROCESSENTRY32 uProcess2;
            byte[] psObject = uProcess.ToByteArray();
            uProcess2 = new PROCESSENTRY32(psObject);

            int retval = Process32First(hSnapShot, psObject);
            while (retval == 1)
            {
                uProcess2 = new PROCESSENTRY32(psObject);

                if (uProcess2.szExeFile.ToLower() == pName.ToLower())
                {
                    CloseToolhelp32Snapshot(hSnapShot);
                    return true;//process is running
                }

                //goto next process
                retval = Process32Next(hSnapShot, psObject);
            }
            // Reached only after enumeration ends with no matching name.
            CloseToolhelp32Snapshot(hSnapShot);
            return false;
        }
        #endregion
    }
}
