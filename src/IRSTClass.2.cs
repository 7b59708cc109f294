/*
 * Looks up a physical drive's SCSI port and target through a native RAID library, then asks the
 * same library for NVMe identify and SMART data, which it writes into two pinned managed buffers.
 * The static wrappers pick the 64-bit or 32-bit DLL export from the process pointer size.
 * getIRSTInfo_NVMe pins the buffers, resolves the address, runs the query, reads the model-number
 * bytes as ASCII and reports success only when that text begins with "TS". Both pinned handles are
 * freed before each return.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SSDScopeApp
{
    class IRSTClass
    {
        /// <summary>
        /// Each export is declared once per DLL bitness with the same Cdecl signature; the wrappers
        /// below choose which one is called.
        /// </summary>
        [DllImport("Dlls\\SSD_Raid64.dll", EntryPoint = "GetScsiAddress", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetScsiAddress64(int Path, ref int PortNumber, ref int PathId);

        [DllImport("Dlls\\SSD_Raid32.dll", EntryPoint = "GetScsiAddress", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetScsiAddress32(int Path, ref int PortNumber, ref int PathId);

        [DllImport("Dlls\\SSD_Raid64.dll", EntryPoint = "getNVMEIdSmart", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getNVMEIdSmart64(int scsiPort, int scsiTargetId, IntPtr id, IntPtr smart, ref ulong disksize);

        [DllImport("Dlls\\SSD_Raid32.dll", EntryPoint = "getNVMEIdSmart", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getNVMEIdSmart32(int scsiPort, int scsiTargetId, IntPtr id, IntPtr smart, ref ulong disksize);

        /// <summary>
        /// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one. P/Invoke loads a DLL on its
        /// first call, so only the DLL matching the process is ever loaded.
        /// </summary>
        public static bool GetScsiAddress(int Path,ref int PortNumber, ref int PathId)
        {
            if (IntPtr.Size == 8)
            {
                return GetScsiAddress64(Path, ref PortNumber, ref PathId);
            }
            else
            {
                return GetScsiAddress32(Path, ref PortNumber, ref PathId);
            }
        }

        /// <summary>
        /// The native call writes through the raw id and smart pointers, so the caller must pass
        /// pinned buffers big enough for both blocks.
        /// </summary>
        public static bool getNVMEIdSmart(int scsiPort, int scsiTargetId, IntPtr id, IntPtr smart, ref ulong disksize)
        {
            if (IntPtr.Size == 8)
            {
                return getNVMEIdSmart64(scsiPort, scsiTargetId, id, smart, ref disksize);
            }

            else
            {
                return getNVMEIdSmart32(scsiPort, scsiTargetId, id, smart, ref disksize);
            }
        }

        /// <summary>
        /// Returns true and sets controllerName to "NVMECTL" only when the address lookup and the
        /// query succeed and the model starts with "TS". Otherwise it returns false and leaves
        /// controllerName unchanged. id_buf and smart_buf are replaced with new arrays in either
        /// case.
        /// </summary>
        public bool getIRSTInfo_NVMe(string physicalDrive, ref byte[] id_buf, ref byte[] smart_buf, ref string controllerName)
        {
            //========================================= ID ==========================================
            // Point at data buffer
            IntPtr id = IntPtr.Zero;
            // 4096 bytes is the size of an NVMe identify block.
            id_buf = new byte[4096];

            // Pinning stops the GC from moving the array while native code writes to its address.
            GCHandle bufHandle = GCHandle.Alloc(id_buf, GCHandleType.Pinned);
            id = bufHandle.AddrOfPinnedObject();
            //========================================================================================

            //========================================= Smart ==========================================
            // Point at data buffer
            IntPtr smart = IntPtr.Zero;
            // 512 bytes is the size of an NVMe SMART/health log page.
            smart_buf = new byte[512];

            GCHandle smartHandle = GCHandle.Alloc(smart_buf, GCHandleType.Pinned);
            smart = smartHandle.AddrOfPinnedObject();
            //========================================================================================

            ulong _diskSize = 0;
            // -1 marks the values as not yet filled in by the native lookup.
            int ScsiPort = -1;
            int TargetId = -1;

            // For example, "\\.\PHYSICALDRIVE2" becomes "2" and then drive number 2. int.Parse
            // throws if anything other than a number remains.
            string drive = physicalDrive.Replace("\\\\.\\PHYSICALDRIVE", "");
            drive = drive.Replace("\0", "");
            int driveNo = int.Parse(drive);
            
            if (GetScsiAddress(driveNo, ref ScsiPort, ref TargetId))
            {

                string strID_String = string.Empty;
                bool getId = getNVMEIdSmart(ScsiPort, TargetId, id, smart, ref _diskSize);
                // If the query fails, strID_String stays empty, so the "TS" check below fails and
                // the method returns false.
                if (getId)
                {
                    //===============================================================================================
                    System.Runtime.InteropServices.Marshal.Copy(id_buf, 0, id, id_buf.Length);
                    System.Runtime.InteropServices.Marshal.Copy(smart_buf, 0, smart, smart_buf.Length);

                    //================== ID - Model Number ================ 
                    System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding(); // ASCIIEncoding

                    // Bytes 24 to 63 inclusive are the 40-byte model number field. Each byte is
                    // decoded on its own and NULs are dropped, but space padding is kept.
                    for (int i = 24; i <= 63; i++)
                    {
                        strID_String += enc.GetString(id_buf, i, 1);
                        strID_String = strID_String.Replace("\0", "");
                    }
                    //===============================================================================================
                }

                if(strID_String.StartsWith("TS"))
                {
                    controllerName = "NVMECTL";
                    bufHandle.Free();
                    smartHandle.Free();
                    return true;
                }
            }

            bufHandle.Free();
            smartHandle.Free();
            return false;
        }
    }
}
