/*
 * Exposes a native disk-inspection library to managed code through two P/Invoke bindings per
 * export: one against the 64-bit DLL, and one against the same export names in the 32-bit DLL via
 * EntryPoint. Each public G-prefixed wrapper checks IntPtr.Size at call time and forwards to the
 * set matching the process bitness. Because the runtime binds a DllImport on its first call, only
 * that DLL gets loaded. String results come back through a caller-allocated StringBuilder that the
 * native code fills, while integer and boolean results are returned directly. The class keeps no
 * state of its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SSDScopeApp
{
    public static class CPPBridge
    {
        /// <summary>
        /// In the 64-bit bindings the C# method names double as the native export names, so
        /// renaming one breaks the binding unless an EntryPoint is added, as in the 32-bit set
        /// below.
        /// </summary>
        [DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Connected(int destIndex);

        [DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DriveCnt();

        [DllImport("Dlls\\x64\\ODIN64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DriveInfos(StringBuilder str, int len, int index);

        [DllImport("Dlls\\x64\\ODIN64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DriveParts(StringBuilder str, int len, int index);

        [DllImport("Dlls\\x64\\ODIN64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SrcSysSize(StringBuilder str, int len, int index);

        [DllImport("Dlls\\x64\\ODIN64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SrcSysUsedSize(StringBuilder str, int len, int srcIndex, int srcDiskNo);

        [DllImport("Dlls\\x64\\ODIN64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SrcSysBytes(StringBuilder str, int len, int srcIndex, int srcDiskNo);

        [DllImport("Dlls\\x64\\ODIN64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DestSysSize(StringBuilder str, int len, int index);

        [DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SrcDiskNo(int devCount);

        [DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ContainedVolumes(int index);

        [DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CanDoVSS(int srcDiskNo, int srcIndex);

        [DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool TypeWarning(int srcDiskNo, int srcIndex);

        /// <summary>
        /// The 32-bit bindings carry a _32 suffix in C# and map back to the unsuffixed export
        /// through EntryPoint, so their signatures have to stay identical to the 64-bit ones above.
        /// </summary>
        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "Connected", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Connected_32(int destIndex);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "DriveCnt", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DriveCnt_32();

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "DriveInfos", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DriveInfos_32(StringBuilder str, int len, int index);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "DriveParts", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DriveParts_32(StringBuilder str, int len, int index);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "SrcSysSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SrcSysSize_32(StringBuilder str, int len, int index);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "SrcSysUsedSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SrcSysUsedSize_32(StringBuilder str, int len, int srcIndex, int srcDiskNo);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "SrcSysBytes", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SrcSysBytes_32(StringBuilder str, int len, int srcIndex, int srcDiskNo);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "DestSysSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DestSysSize_32(StringBuilder str, int len, int index);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "SrcDiskNo", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SrcDiskNo_32(int devCount);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "ContainedVolumes", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ContainedVolumes_32(int index);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "CanDoVSS", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CanDoVSS_32(int srcDiskNo, int srcIndex);

        [DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "TypeWarning", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool TypeWarning_32(int srcDiskNo, int srcIndex);

        /// <summary>
        /// Mind the argument order: this method and GCanDoVSS take srcDiskNo first, while
        /// GSrcSysUsedSize and GSrcSysBytes take srcIndex first, and each wrapper passes its
        /// arguments through unchanged. Any pointer size other than 4 or 8 bytes yields false
        /// without calling native code.
        /// </summary>
        public static bool GTypeWarning(int srcDiskNo, int srcIndex)
        {
            if (IntPtr.Size == 8) return TypeWarning(srcDiskNo, srcIndex);
            else if(IntPtr.Size == 4) return TypeWarning_32(srcDiskNo, srcIndex);
            else return false;
        }

        public static bool GCanDoVSS(int srcDiskNo, int srcIndex)
        {
            if (IntPtr.Size == 8) return CanDoVSS(srcDiskNo, srcIndex);
            else if (IntPtr.Size == 4) return CanDoVSS_32(srcDiskNo, srcIndex);
            else return false;
        }

        public static bool GConnected(int destIndex)
        {
            if(IntPtr.Size == 8) return Connected(destIndex);
            else if(IntPtr.Size == 4) return Connected_32(destIndex);
            else return false;
        }

        /// <summary>
        /// Returns 0 for an unrecognised pointer size, which callers cannot tell apart from a
        /// native count of zero.
        /// </summary>
        public static int GDriveCnt()
        {
            if (IntPtr.Size == 8) return DriveCnt();
            else if (IntPtr.Size == 4) return DriveCnt_32();
            else return 0;
        }

        /// <summary>
        /// Allocates a 255-character buffer and passes its Capacity as len, telling the native
        /// function how many UTF-16 characters it may write, since CharSet.Unicode marshals the
        /// StringBuilder as a wide-character buffer. ToString returns the text the native side
        /// wrote, which is empty if it wrote nothing.
        /// </summary>
        public static string GDriveInfos(int index)
        {
            StringBuilder resultStr = new StringBuilder(255);
            if (IntPtr.Size == 4) DriveInfos_32(resultStr, resultStr.Capacity, index);
            else if (IntPtr.Size == 8) DriveInfos(resultStr, resultStr.Capacity, index);
            else return "";
            return resultStr.ToString();
        }

        /// <summary>
        /// Uses the same buffer pattern as GDriveInfos, as do the other string wrappers below. A
        /// fresh 255-character StringBuilder is made per call, so concurrent calls never share a
        /// buffer.
        /// </summary>
        public static string GSrcSysSize(int index)
        {
            StringBuilder resultStr = new StringBuilder(255);
            if (IntPtr.Size == 4) SrcSysSize_32(resultStr, resultStr.Capacity, index);
            else if (IntPtr.Size == 8) SrcSysSize(resultStr, resultStr.Capacity, index);
            else return "";
            return resultStr.ToString();
        }

        /// <summary>
        /// Here srcIndex precedes srcDiskNo, matching the native signature. An unrecognised pointer
        /// size returns an empty string before any native call.
        /// </summary>
        public static string GSrcSysUsedSize(int srcIndex, int srcDiskNo)
        {
            StringBuilder resultStr = new StringBuilder(255);
            if (IntPtr.Size == 4) SrcSysUsedSize_32(resultStr, resultStr.Capacity, srcIndex, srcDiskNo);
            else if (IntPtr.Size == 8) SrcSysUsedSize(resultStr, resultStr.Capacity, srcIndex, srcDiskNo);
            else return "";
            return resultStr.ToString();
        }

        public static string GSrcSysBytes(int srcIndex, int srcDiskNo)
        {
            StringBuilder resultStr = new StringBuilder(255);
            if (IntPtr.Size == 4) SrcSysBytes_32(resultStr, resultStr.Capacity, srcIndex, srcDiskNo);
            else if (IntPtr.Size == 8) SrcSysBytes(resultStr, resultStr.Capacity, srcIndex, srcDiskNo);
            else return "";
            return resultStr.ToString();
        }

        public static string GDestSysSize(int index)
        {
            StringBuilder resultStr = new StringBuilder(255);
            if (IntPtr.Size == 4) DestSysSize_32(resultStr, resultStr.Capacity, index);
            else if (IntPtr.Size == 8) DestSysSize(resultStr, resultStr.Capacity, index);
            else return "";
            return resultStr.ToString();
        }

        public static string GDriveParts(int index)
        {
            StringBuilder resultStr = new StringBuilder(255);
            if (IntPtr.Size == 4) DriveParts_32(resultStr, resultStr.Capacity, index);
            else if (IntPtr.Size == 8) DriveParts(resultStr, resultStr.Capacity, index);
            else return "";
            return resultStr.ToString();
        }

        /// <summary>
        /// Passes devCount straight through and returns whatever disk number the native code
        /// computes from it, or 0 for an unrecognised pointer size.
        /// </summary>
        public static int GSrcDiskNo(int devCount)
        {
            if (IntPtr.Size == 8) return SrcDiskNo(devCount);
            else if (IntPtr.Size == 4) return SrcDiskNo_32(devCount);
            else return 0;
        }

        /// <summary>
        /// Returns the native count for the drive at index, or 0 for an unrecognised pointer size.
        /// </summary>
        public static int GContainedVolumes(int index)
        {
            if (IntPtr.Size == 8) return ContainedVolumes(index);
            else if (IntPtr.Size == 4) return ContainedVolumes_32(index);
            else return 0;
        }
    }
}
