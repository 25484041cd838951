/*
 * Finds Windows CE processes by executable name through a ToolHelp process snapshot, and either
 * terminates every match or reports whether one is running, optionally only when it owns the
 * foreground window. Each public method creates its own snapshot and walks it with Process32First
 * and Process32Next into one reused raw byte buffer. Each entry is decoded by fixed offsets into a
 * PROCESSENTRY32 object, and names are compared case-insensitively. The snapshot is closed after
 * the walk, and no state is shared between calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ga_clean
{
    class AProcess
    {
        /// <summary>
        /// Access mask requested from OpenProcess in Kill; the resulting handle is then used for
        /// both GetExitCodeProcess and TerminateProcess.
        /// </summary>
        private const UInt32 PROCESS_ALL_ACCESS = 0x001F0FFF;

        /// <summary>
        /// Only TH32CS_SNAPPROCESS and TH32CS_SNAPNOHEAPS are used, by both Kill and IsRunning; the
        /// Flags attribute lets them be OR-ed into one dwFlags value.
        /// </summary>
        [Flags]
        private enum SnapshotFlags : uint
        {
            TH32CS_INHERIT = 0x80000000,
            TH32CS_SNAPALL = 0x0000001F,
            TH32CS_SNAPHEAPLIST = 0x00000001,
            TH32CS_SNAPMODULE = 0x00000008,
            TH32CS_SNAPMODULE32 = 0x00000010,
            TH32CS_SNAPPROCESS = 0x00000002,
            TH32CS_SNAPTHREAD = 0x00000004,
            TH32CS_SNAPNOHEAPS = 0x40000000
        }

        /// <summary>
        /// Byte-level helpers over the raw entry buffer; values go through BitConverter, so they
        /// are read and written in the machine's own byte order, the same order the native call
        /// fills the buffer in.
        /// </summary>
        class Util
        {
            internal static UInt32 GetUInt(byte[] aData, int Offset)
            {
                return BitConverter.ToUInt32(aData, Offset);
            }

            /// <summary>
            /// Writes the four bytes of an int at Offset; its only use is putting the structure
            /// size into dwSize.
            /// </summary>
            internal static void SetUInt(byte[] aData, int Offset, int Value)
            {
                Byte[] ByteArray = BitConverter.GetBytes(Value);
                Buffer.BlockCopy(ByteArray, 0, aData, Offset, ByteArray.Length);
            }

            /// <summary>
            /// Length is a byte count, not a character count: UTF-16 takes two bytes per character,
            /// so 260 bytes decode to at most 130 characters.
            /// </summary>
            internal static string GetString(byte[] aData, int Offset, int Length)
            {
                string A = Encoding.Unicode.GetString(aData, Offset, Length);
                return A;
            }
        }

        // PInvoke
        [DllImport("toolhelp.dll", SetLastError = true)]
        static extern IntPtr CreateToolhelp32Snapshot([In]SnapshotFlags dwFlags, [In]uint processid);

        /// <summary>
        /// Releases the snapshot handle; Kill and IsRunning each call it once after their
        /// enumeration loop ends.
        /// </summary>
        [DllImport("toolhelp.dll", SetLastError = true)]
        static extern bool CloseToolhelp32Snapshot(IntPtr hSnapshot);

        [DllImport("coredll.dll")]
        static extern IntPtr OpenProcess(uint flags, bool fInherit, uint PID);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hHandle);

        /// <summary>
        /// Process32First and Process32Next fill the caller's byte array with an entry and return
        /// nonzero on success; the loops here continue only while the result equals exactly 1.
        /// </summary>
        [DllImport("toolhelp.dll", SetLastError = true)]
        static extern int Process32First(IntPtr handle, byte[] pe);

        [DllImport("toolhelp.dll", SetLastError = true)]
        static extern int Process32Next(IntPtr handle, byte[] pe);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint lpdwProcessId);

        /// <summary>
        /// Managed view of one toolhelp process entry, built by decoding a 564-byte buffer at fixed
        /// offsets rather than by marshalling a struct.
        /// </summary>
        class PROCESSENTRY32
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
            /// szExeFile occupies MAX_PATH UTF-16 characters, or 520 bytes, so the next field
            /// starts at 36 + 520 = 556.
            /// </summary>
            private const int ExeFileOffset = 36;
            private const int MemoryBaseOffset = 556;
            private const int AccessKeyOffset = 560;
            /// <summary>
            /// Total buffer length is 560 + 4 = 564 bytes; it is also written into dwSize, which
            /// the native enumeration functions require before they fill the buffer.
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
            public Int64 pcPriClassBase;
            public UInt32 dwFlags;
            public string szExeFile;
            public UInt32 th32MemoryBase;
            public UInt32 th32AccessKey;

            public PROCESSENTRY32() { }

            /// <summary>
            /// Decodes each field from its offset in a filled buffer; trailing NUL characters are
            /// trimmed from the name so it compares equal to a plain name such as galarmscreen.exe.
            /// </summary>
            public PROCESSENTRY32(byte[] aData)
            {
                dwSize = Util.GetUInt(aData, SizeOffset);
                cntUsage = Util.GetUInt(aData, UsageOffset);
                th32ProcessID = Util.GetUInt(aData, ProcessIDOffset);
                th32DefaultHeapID = Util.GetUInt(aData, DefaultHeapIDOffset);
                th32ModuleID = Util.GetUInt(aData, ModuleIDOffset);
                cntThreads = Util.GetUInt(aData, ThreadsOffset);
                th32ParentProcessID = Util.GetUInt(aData, ParentProcessIDOffset);
                pcPriClassBase = Util.GetUInt(aData, PriClassBaseOffset);
                dwFlags = Util.GetUInt(aData, dwFlagsOffset);
                szExeFile = Util.GetString(aData, ExeFileOffset, MAX_PATH).TrimEnd('\0');
                th32MemoryBase = Util.GetUInt(aData, MemoryBaseOffset);
                th32AccessKey = Util.GetUInt(aData, AccessKeyOffset);
            }

            /// <summary>
            /// Produces an all-zero buffer of Size bytes with only dwSize set to 564, ready to pass
            /// to Process32First.
            /// </summary>
            public byte[] ToByteArray()
            {
                byte[] aData = new byte[Size];
                Util.SetUInt(aData, SizeOffset, Size);
                return aData;
            }
            public string ExeFile { get { return szExeFile; } }
            /// <summary>
            /// Widens the 32-bit id to ulong; callers cast it back to uint for OpenProcess or
            /// compare it with a uint process id.
            /// </summary>
            public ulong ProcessID { get { return th32ProcessID; } }
            public UInt32 BaseAddress { get { return th32MemoryBase; } }
            public ulong ThreadCount { get { return cntThreads; } }
        }


        [DllImport("CoreDLL.dll", SetLastError = true)]
        private extern static bool GetExitCodeProcess(IntPtr Handle, out IntPtr Wait);


        [DllImport("CoreDll.dll", SetLastError = true)]
        private static extern int TerminateProcess(IntPtr processIdOrHandle, IntPtr exitCode);


        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Terminates every process in the snapshot whose executable name matches pName, ignoring
        /// case, and returns true if at least one matched. The loop does not stop at the first
        /// match, so two instances of the same program are both ended.
        /// </summary>
        static public bool Kill(string pName)
        {
            bool ret = false;
            IntPtr hSnapshot = CreateToolhelp32Snapshot(SnapshotFlags.TH32CS_SNAPPROCESS | SnapshotFlags.TH32CS_SNAPNOHEAPS, 0);
            // One buffer is allocated with dwSize set, and it is passed to every Process32First
            // and Process32Next call in the loop.
            PROCESSENTRY32 OnePEntry = new PROCESSENTRY32();
            byte[] ByteArray = OnePEntry.ToByteArray();
            OnePEntry = new PROCESSENTRY32(ByteArray);
            int bOk = Process32First(hSnapshot, ByteArray);

            while (bOk == 1)
            {
                // Decoded afresh on each iteration because the native call has overwritten the
                // buffer.
                OnePEntry = new PROCESSENTRY32(ByteArray);
                if (OnePEntry.szExeFile.ToLower() == pName.ToLower())
                {
                    IntPtr p = OpenProcess(PROCESS_ALL_ACCESS, false, (uint)OnePEntry.ProcessID);
                    IntPtr i;
                    // The process's current exit code is read and then handed to TerminateProcess
                    // as the code it ends with.
                    GetExitCodeProcess(p, out i);
                    TerminateProcess(p, i);
                    // The handle is closed right after termination; ret records only that a match
                    // was found, not that termination succeeded.
                    CloseHandle(p);
                    ret = true;
                }
                bOk = Process32Next(hSnapshot, ByteArray);
            }
            CloseToolhelp32Snapshot(hSnapshot);
            return (ret);
        }


        /// <summary>
        /// Shorthand for the name-only check, with no foreground requirement.
        /// </summary>
        static public bool IsRunning(string pName)
        {
            return (IsRunning(pName, false));
        }

        /// <summary>
        /// Returns true on the first matching entry. With Foreground set, a match counts only when
        /// the foreground window belongs to that process id; if there is no foreground window,
        /// nothing is counted and the result is false.
        /// </summary>
        static public bool IsRunning(string pName, bool Foreground)
        {
            IntPtr hSnapshot = CreateToolhelp32Snapshot(SnapshotFlags.TH32CS_SNAPPROCESS | SnapshotFlags.TH32CS_SNAPNOHEAPS, 0);
            PROCESSENTRY32 OnePEntry = new PROCESSENTRY32();
            byte[] ByteArray = OnePEntry.ToByteArray();
            OnePEntry = new PROCESSENTRY32(ByteArray);
            int bOk = Process32First(hSnapshot, ByteArray);
            int ct = 0;

            while (bOk == 1)
            {
                OnePEntry = new PROCESSENTRY32(ByteArray);
                if (OnePEntry.szExeFile.ToLower() == pName.ToLower())
                {
                    if (Foreground)
                    {
                        IntPtr ptrForeground = GetForegroundWindow();
                        if (ptrForeground != IntPtr.Zero)
                        {
                            uint PID;
                            // Compares the foreground window's owning process id with this entry;
                            // if they differ, the loop goes on, so a later instance with the same
                            // name can still match.
                            GetWindowThreadProcessId(ptrForeground, out PID);
                            if (PID == OnePEntry.ProcessID)
                            {
                                ct++;
                                break;
                            }
                        }
                    }
                    else
                    {
                        ct++;
                        break;
                    }
                }
                bOk = Process32Next(hSnapshot, ByteArray);
            }
            CloseToolhelp32Snapshot(hSnapshot);
            // ct is only ever 0 or 1, because each increment is followed by break.
            if (ct >= 1)
                return (true);
            else
                return (false);
        }
    }
}
