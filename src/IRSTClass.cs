/*
 * Reads NVMe identify and SMART data for a physical drive through a native library and reports
 * whether the drive's model string starts with "TS". The static wrappers choose the 64-bit or the
 * 32-bit DLL by pointer size. getIRSTInfo_NVMe first maps the drive number to a SCSI port and
 * target, then passes them to the native read along with pinned managed buffers.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Shell;
using System.Runtime.InteropServices;
using System.Management;
using System.Windows;

namespace SSDScopeApp
{
    class IRSTClass
    {
        #region DLLIMPORTS

        [DllImport("Dlls\\SSD_Raid64.dll", EntryPoint = "GetScsiAddress", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetScsiAddress64(int Path, ref int PortNumber, ref int PathId);
        [DllImport("Dlls\\SSD_Raid32.dll", EntryPoint = "GetScsiAddress", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetScsiAddress32(int Path, ref int PortNumber, ref int PathId);

        [DllImport("Dlls\\SSD_Raid64.dll", EntryPoint = "getNVMEIdSmart", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getNVMEIdSmart64(int scsiPort, int scsiTargetId, IntPtr id, IntPtr smart, ref ulong disksize);
        [DllImport("Dlls\\SSD_Raid32.dll", EntryPoint = "getNVMEIdSmart", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getNVMEIdSmart32(int scsiPort, int scsiTargetId, IntPtr id, IntPtr smart, ref ulong disksize);

        #endregion DLLIMPORTS

        #region Functions
        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process, so the DLL that gets loaded matches the
        /// process bitness; a DLL of the other bitness cannot be loaded into the process.
        /// </summary>
        public static bool GetScsiAddress(int Path, ref int PortNumber, ref int PathId) {
            return (IntPtr.Size == 8) ? GetScsiAddress64(Path, ref PortNumber, ref PathId) : GetScsiAddress32(Path, ref PortNumber, ref PathId);
        }
        public static bool getNVMEIdSmart(int scsiPort, int scsiTargetId, IntPtr id, IntPtr smart, ref ulong disksize)
        {
            return (IntPtr.Size == 8) ? getNVMEIdSmart64(scsiPort, scsiTargetId, id, smart, ref disksize) : getNVMEIdSmart32(scsiPort, scsiTargetId, id, smart, ref disksize);
        }

        /// <summary>
        /// Returns true, and sets controllerName, only when the model string starts with "TS".
        /// id_buf and smart_buf are replaced with new 4096- and 512-byte arrays, which the caller
        /// receives in every case.
        /// </summary>
        public bool getIRSTInfo_NVMe(string physicalDrive, ref byte[] id_buf, ref byte[] smart_buf, ref string controllerName)
        {
            IntPtr pId = IntPtr.Zero;
            id_buf = new byte[4096];
            // Pinning stops the array from moving while the native code writes through its
            // address. The finally block frees both handles even when parsing throws.
            GCHandle hId = GCHandle.Alloc(id_buf, GCHandleType.Pinned);
            pId = hId.AddrOfPinnedObject();

            IntPtr pSmart = IntPtr.Zero;
            smart_buf = new byte[512];
            GCHandle hSmart = GCHandle.Alloc(smart_buf, GCHandleType.Pinned);
            pSmart = hSmart.AddrOfPinnedObject();

            try
            {
                UInt64 disksize = 0;

                int scsiPort         = -1;
                int scsiTargetId     = -1; 

                // The drive number is what remains after removing the device prefix and any null
                // characters, so "\\.\PHYSICALDRIVE2" becomes "2" and index 2. A path in any other
                // form makes int.Parse throw.
                string instanceNumber = physicalDrive.Replace("\\\\.\\PHYSICALDRIVE", "");
                instanceNumber = instanceNumber.Replace("\0", "");
                int index = int.Parse(instanceNumber);

                if (GetScsiAddress(index, ref scsiPort, ref scsiTargetId))
                {
                    string identifier = string.Empty;
                    // getNVMEIdSmart reads the information from NVMe
                    bool ret = getNVMEIdSmart(scsiPort, scsiTargetId, pId, pSmart, ref disksize);
                    if( ret )
                    {
                        Marshal.Copy(id_buf, 0, pId, id_buf.Length);      // Identify information
                        Marshal.Copy(smart_buf, 0, pSmart, smart_buf.Length);    // SMART/Health information

                        System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                        // Bytes 24 through 63 of the NVMe Identify Controller data are the 40-byte
                        // model number. They are read one ASCII byte at a time, and nulls are
                        // removed as they appear.
                        for( int i= 24; i<= 63; i++ )
                        {
                            identifier = identifier + ascii.GetString(id_buf, i, 1);
                            identifier = identifier.Replace("\0", "");
                        }
                    }
                    // If the native read fails, the identifier stays empty, so this check fails
                    // and the method returns false.
                    if(identifier.StartsWith("TS"))
                    {
                        controllerName = "NVMECTL";
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                hId.Free();
                hSmart.Free();
            }
        }

        #endregion Functions

    }
}
