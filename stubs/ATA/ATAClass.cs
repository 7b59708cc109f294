// Stand-in for the maker's ATA command library (not available). Opening and closing a drive are
// the Windows calls themselves; no drive command is sent: every command answers that no drive
// responded (false, or no data), and no buffer is filled.
using System;
using System.Runtime.InteropServices;

namespace ATA
{
    public class ATAClass
    {
        public const int SCSI_IOCTL_DATA_IN = 1;

        [Flags]
        public enum EFileAccess : uint
        {
            GenericAll = 0x10000000
        }

        [Flags]
        public enum EFileShare : uint
        {
            Read = 0x00000001,
            Write = 0x00000002
        }

        public enum ECreationDisposition : uint
        {
            OpenExisting = 3
        }

        [Flags]
        public enum EFileAttributes : uint
        {
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000
        }

        public enum NVMeCmdType
        {
            NonData
        }

        /// <summary>ATA registers of one command, sent and returned.</summary>
        public struct TaskFile
        {
            public byte Feature;
            public byte Count;
            public byte Sector_Number_Register;
            public byte Cylinder_Low_Register;
            public byte Cylinder_High_Register;
            public byte Devic_Register;
            public byte Command;
            public byte Reserved;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFile(string fileName, EFileAccess access, EFileShare share, IntPtr securityAttributes,
            ECreationDisposition creationDisposition, EFileAttributes flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        public bool ATACommand(IntPtr handle, ref TaskFile command, ref TaskFile result, int dataLength, ref byte[] data,
            bool dataIn, bool dma, bool extended, bool noData)
        {
            return false;
        }

        public bool SCSICommand(IntPtr handle, int cdbLength, byte[] cdb, int dataLength, ref byte[] data, int direction)
        {
            return false;
        }

        public byte[] NVMeCmdAsSCSI(IntPtr handle, NVMeCmdType type, byte[] command)
        {
            return null;
        }

        public bool idenfityDevice(IntPtr handle, ref byte[] idBuffer)
        {
            return false;
        }

        public bool idenfityDeviceUsingDFP(IntPtr handle, ref byte[] idBuffer)
        {
            return false;
        }

        public bool ATA_SMART(IntPtr handle, ref byte[] smartBuffer)
        {
            return false;
        }

        public bool ATASMARTUsingDFP(IntPtr handle, ref byte[] smartBuffer)
        {
            return false;
        }

        public bool ReadID_SCSI(IntPtr handle, ref byte[] idBuffer)
        {
            return false;
        }

        public bool ReadSMART_SCSI(IntPtr handle, ref byte[] smartBuffer)
        {
            return false;
        }
    }
}
