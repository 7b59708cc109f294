// Stand-in for the maker's device library TSDeviceInfoLib (not available): the device classes
// the program probes drives with. No drive is talked to: every command answers that no drive
// responded (false, an empty controller name, no RAID members), and no buffer is filled.
using System;
using System.Collections.Generic;

namespace TSDeviceInfoLib
{
    public static class Constants
    {
        public const int TS_ID_BUFFER_SIZE_0_5K = 512;
        public const int TS_ID_BUFFER_SIZE_4K = 4096;
        public const int TS_SMART_BUFFER_SIZE_4K = 4096;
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

    /// <summary>One member disk reported by a RAID controller.</summary>
    public class RaidInfo
    {
        public byte[] id;
        public byte[] smart;
        public string ctl;
        public ulong nvmeDiskSize;
        public int raidStatus;
        public int raidType;
    }

    public abstract class Device
    {
        protected Device(string phyDrive)
        {
        }

        public virtual bool GetIDBuffer(IntPtr handle, ref byte[] idBuffer)
        {
            return false;
        }

        public virtual bool GetSMARTBuffer(IntPtr handle, ref byte[] smartBuffer)
        {
            return false;
        }

        public virtual string GetControllerName(IntPtr handle)
        {
            return string.Empty;
        }

        public virtual List<RaidInfo> GetRaidDeviceList()
        {
            return new List<RaidInfo>();
        }
    }

    public class ATADevice : Device
    {
        public ATADevice(string phyDrive) : base(phyDrive) { }

        public bool SendATACommand(IntPtr handle, ref TaskFile command, ref TaskFile result, int dataLength, ref byte[] data,
            bool dataIn, bool dma, bool extended, bool noData)
        {
            return false;
        }
    }

    public class ATA64Device : ATADevice
    {
        public ATA64Device(string phyDrive) : base(phyDrive) { }
    }

    public class ATADFPDevice : Device
    {
        public ATADFPDevice(string phyDrive) : base(phyDrive) { }
    }

    public class SCSIDevice : Device
    {
        public SCSIDevice(string phyDrive) : base(phyDrive) { }

        public bool GetSMARTThresholdBuffer(IntPtr handle, ref byte[] thresholdBuffer)
        {
            return false;
        }
    }

    public class NVMeDevice : Device
    {
        public NVMeDevice(string phyDrive) : base(phyDrive) { }
    }

    public class SCSINVMeDevice : Device
    {
        public SCSINVMeDevice(string phyDrive) : base(phyDrive) { }
    }
}

namespace Helper
{
    /// <summary>USB-bridge and RAID helpers of the device library.</summary>
    public static class RaidHelper
    {
        /// <summary>Asks a USB bridge for its disk's status; no bridge answers, so the status stays as given.</summary>
        public static bool RTK_GetDiskStatus<TStatus>(IntPtr handle, ref TStatus status) where TStatus : struct
        {
            return false;
        }
    }
}
