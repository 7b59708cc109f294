/*
 * Routes each public query to one of two native libraries, chosen by the size of a pointer in the
 * running process. Every native function is declared twice: once against the 64-bit library, and
 * once under a _32 name whose EntryPoint keeps the same export name, against the 32-bit library.
 * Each G-prefixed wrapper tests IntPtr.Size on every call and invokes only the matching
 * declaration. Wrappers that return text hand the native side a StringBuilder of capacity 255 plus
 * that capacity as the length limit, then return whatever was written. No state is kept between
 * calls; indexes and disk numbers pass through unchanged.
 */
using System;
using System.Text;

namespace SSDScopeApp
{
    public static class CPPBridge
    {
       
        /// <summary>
        /// These 64-bit declarations bind by method name, so each C# name must match the export
        /// name in the 64-bit library exactly.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern bool Connected(int destIndex);

        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int DriveCnt();

        /// <summary>
        /// CharSet.Unicode marshals the StringBuilder as a writable UTF-16 buffer, and the native
        /// function fills it with at most len characters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DriveInfos(StringBuilder str, int len, int index);

        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DriveParts(StringBuilder str, int len, int index);

        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void SrcSysSize(StringBuilder str, int len, int index);

        /// <summary>
        /// The argument order here is srcIndex then srcDiskNo, the reverse of CanDoVSS and
        /// TypeWarning, so callers must not swap them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void SrcSysUsedSize(StringBuilder str, int len, int srcIndex, int srcDiskNo);

        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void SrcSysBytes(StringBuilder str, int len, int srcIndex, int srcDiskNo);

        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DestSysSize(StringBuilder str, int len, int index);

        /// <summary>
        /// The argument is a device count, not a disk index; the returned int is passed back
        /// unchanged by GSrcDiskNo.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int SrcDiskNo(int devCount);

        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int ContainedVolumes(int index);

        /// <summary>
        /// This takes srcDiskNo first and srcIndex second, like TypeWarning.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern bool CanDoVSS(int srcDiskNo, int srcIndex);


        [System.Runtime.InteropServices.DllImport("Dlls\\x64\\ODIN64.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern bool TypeWarning(int srcDiskNo, int srcIndex);

        // 32-bits
        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "Connected", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern bool Connected_32(int destIndex);

        /// <summary>
        /// Each _32 declaration uses EntryPoint to reach the export with the unsuffixed name, so
        /// the two versions differ only in which library file they load.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "DriveCnt", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int DriveCnt_32();

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "DriveInfos", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DriveInfos_32(StringBuilder str, int len, int index);

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "DriveParts", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DriveParts_32(StringBuilder str, int len, int index);

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "SrcSysSize", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void SrcSysSize_32(StringBuilder str, int len, int index);

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "SrcSysUsedSize", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void SrcSysUsedSize_32(StringBuilder str, int len, int srcIndex, int srcDiskNo);

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "SrcSysBytes", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void SrcSysBytes_32(StringBuilder str, int len, int srcIndex, int srcDiskNo);

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "DestSysSize", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DestSysSize_32(StringBuilder str, int len, int index);

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "SrcDiskNo", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int SrcDiskNo_32(int devCount);

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "ContainedVolumes", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int ContainedVolumes_32(int index);

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "CanDoVSS", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern bool CanDoVSS_32(int srcDiskNo, int srcIndex);

        [System.Runtime.InteropServices.DllImport("Dlls\\Win32\\ODIN32.dll", EntryPoint = "TypeWarning", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern bool TypeWarning_32(int srcDiskNo, int srcIndex);

        /// <summary>
        /// Returns the native TypeWarning result for the given disk number and source index, from
        /// whichever library matches the process bitness.
        /// </summary>
        public static bool GTypeWarning(int srcDiskNo, int srcIndex)
        {
            // Any pointer size other than 8 falls through to the 32-bit library; only the string
            // wrappers treat an unexpected size separately.
            if (IntPtr.Size == 8 /*64 bit*/)
                return TypeWarning(srcDiskNo, srcIndex);
            return TypeWarning_32(srcDiskNo, srcIndex);
        }
        /// <summary>
        /// Passes srcDiskNo and srcIndex in the order the native CanDoVSS expects and returns its
        /// bool unchanged.
        /// </summary>
        public static bool GCanDoVSS(int srcDiskNo, int srcIndex)
        {
            if (IntPtr.Size == 8 /*64 bit*/)
                return CanDoVSS(srcDiskNo, srcIndex);
            return CanDoVSS_32(srcDiskNo, srcIndex);
        }
        /// <summary>
        /// Reports the native Connected state for a destination index.
        /// </summary>
        public static bool GConnected(int destIndex)
        {
            if (IntPtr.Size == 8 /*64 bit*/)
                return Connected(destIndex);
            return Connected_32(destIndex);
        }
        /// <summary>
        /// Returns the native drive count; the index arguments of the other wrappers are presumably
        /// meant to fall within it, though nothing here checks that.
        /// </summary>
        public static int GDriveCnt()
        {
            if (IntPtr.Size == 8 /*64 bit*/)
                return DriveCnt();
            return DriveCnt_32();
        }

        /// <summary>
        /// Fills a 255-character buffer with the native drive description for the given index and
        /// returns it as a string.
        /// </summary>
        public static string GDriveInfos(int index)
        {
            // The capacity doubles as the len argument, so the native side can write at most 255
            // characters; longer text would have to be cut off on that side.
            StringBuilder sb = new StringBuilder(255);
            // Unlike the bool and int wrappers, this one checks for 4 and 8 explicitly and returns
            // an empty string for any other pointer size without calling native code.
            if (IntPtr.Size == 4 /*32bit*/)
            {
                DriveInfos_32(sb, sb.Capacity, index);
            }
            else if (IntPtr.Size == 8 /*64bit*/)
            {
                    DriveInfos(sb, sb.Capacity, index);
            }
            else return "";
            // If the native call writes nothing, this returns an empty string, not null.
            return sb.ToString();
        }
        /// <summary>
        /// Same buffer pattern as GDriveInfos, but for the source system size text at the given
        /// index.
        /// </summary>
        public static string GSrcSysSize(int index)
        {
            StringBuilder sb = new StringBuilder(255);
            if (IntPtr.Size == 4 /*32bit*/)
            {
                SrcSysSize_32(sb, sb.Capacity, index);
            }
            else if (IntPtr.Size == 8 /*64bit*/)
            {
                SrcSysSize(sb, sb.Capacity, index);
            }
            else return "";
            return sb.ToString();
        }
        /// <summary>
        /// Arguments are forwarded as srcIndex, srcDiskNo, matching the native declaration order.
        /// </summary>
        public static string GSrcSysUsedSize(int srcIndex, int srcDiskNo)
        {
            StringBuilder sb = new StringBuilder(255);
            if (IntPtr.Size == 4 /*32bit*/)
            {
                SrcSysUsedSize_32(sb, sb.Capacity, srcIndex, srcDiskNo);
            }
            else if (IntPtr.Size == 8 /*64bit*/)
            {
                SrcSysUsedSize(sb, sb.Capacity, srcIndex, srcDiskNo);
            }
            else return "";
            return sb.ToString();
        }
        /// <summary>
        /// Returns the native byte-count text for the source system as a string, using the same
        /// 255-character buffer.
        /// </summary>
        public static string GSrcSysBytes(int srcIndex, int srcDiskNo)
        {
            StringBuilder sb = new StringBuilder(255);
            if (IntPtr.Size == 4 /*32bit*/)
            {
                SrcSysBytes_32(sb, sb.Capacity, srcIndex, srcDiskNo);
            }
            else if (IntPtr.Size == 8 /*64bit*/)
            {
                SrcSysBytes(sb, sb.Capacity, srcIndex, srcDiskNo);
            }
            else return "";
            return sb.ToString();
        }
        /// <summary>
        /// Returns the destination system size text for the given index.
        /// </summary>
        public static string GDestSysSize(int index)
        {
            StringBuilder sb = new StringBuilder(255);
            if (IntPtr.Size == 4 /*32bit*/)
            {
                DestSysSize_32(sb, sb.Capacity, index);
            }
            else if (IntPtr.Size == 8 /*64bit*/)
            {
                DestSysSize(sb, sb.Capacity, index);
            }
            else return "";
            return sb.ToString();
        }
        /// <summary>
        /// Returns the native partition description for the given drive index, using the same
        /// 255-character limit.
        /// </summary>
        public static string GDriveParts(int index)
        {
            StringBuilder sb = new StringBuilder(255);
            if (IntPtr.Size == 4 /*32bit*/)
            {
                DriveParts_32(sb, sb.Capacity, index);
            }
            else if (IntPtr.Size == 8 /*64bit*/)
            {
                DriveParts(sb, sb.Capacity, index);
            }
            else return "";
            return sb.ToString(); ;
        }
        /// <summary>
        /// Forwards the device count to the native SrcDiskNo and returns its int result.
        /// </summary>
        public static int GSrcDiskNo(int devCount)
        {
            if (IntPtr.Size == 8 /*64 bit*/)
                return SrcDiskNo(devCount);
            return SrcDiskNo_32(devCount);
        }
        /// <summary>
        /// Returns the native count of contained volumes for a drive index.
        /// </summary>
        public static int GContainedVolumes(int index)
        {
            if (IntPtr.Size == 8 /*64 bit*/)
                return ContainedVolumes(index);
            return ContainedVolumes_32(index);
        }
    }

}
