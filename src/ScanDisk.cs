using System;
using System.Windows;
using TSDeviceInfoLib;


namespace SSDScopeApp
{
    /// <summary>
    /// Issues raw ATA commands to a drive through an open handle.
    /// </summary>
    class ScanDisk
    {


        /// <summary>
        /// Reads BufferSize bytes starting at LBA with one READ DMA command. Returns -1 if the
        /// command could not be sent, -3 on device fault, 0 on success, otherwise the decimal error
        /// code built below.
        /// </summary>
        static public int ReadDMA(IntPtr handle, UInt64 LBA, byte[] DataBuffer, UInt64 BufferSize)
        {
            Device ATAInstance = null;
            #region create Device Instance
            if (Environment.Is64BitOperatingSystem)
            {
                ATAInstance = new ATA64Device("");
            }
            else
            {
                ATAInstance = new ATADevice("");
            }
            #endregion
            TaskFile CurATA_TF = new TaskFile();
            TaskFile RetATA_TF = new TaskFile();
            #region Send Read DMA Command
            CurATA_TF.Feature = 0x00;
            // Count is one byte: BufferSize should be a multiple of 512 and at most 255 sectors;
            // 256 sectors (128 KiB) truncates to 0.
            CurATA_TF.Count = (byte)(BufferSize / 512);
            // LBA bits 0-23 go in these registers and bits 24-27 in the device register's low
            // nibble, beside 0x40 (LBA mode), so reachable sectors end at 268,435,455.
            CurATA_TF.Sector_Number_Register = (byte)(LBA & 0x000000FF);
            CurATA_TF.Cylinder_Low_Register = (byte)((LBA & 0x0000FF00) >> 8);
            CurATA_TF.Cylinder_High_Register = (byte)((LBA & 0x00FF0000) >> 16);
            CurATA_TF.Devic_Register = (byte)(0x40 | ((LBA >> 24) & 0x0F));
            // 0xC8 is the 28-bit READ DMA command.
            CurATA_TF.Command = (byte)0xC8;
            CurATA_TF.Reserved = 0x00;

            bool isSuccess = false;
            if (Environment.Is64BitOperatingSystem)
            {
                isSuccess = ((ATA64Device)ATAInstance).SendATACommand(handle, ref CurATA_TF, ref RetATA_TF, (int)BufferSize, ref DataBuffer, true, true, false, false);
            }
            else
            {
                isSuccess = ((ATADevice)ATAInstance).SendATACommand(handle, ref CurATA_TF, ref RetATA_TF, (int)BufferSize, ref DataBuffer, true, true, false, false);
            }
            #endregion
            if (!isSuccess)
            {
                return -1;
            }
            else if ((CurATA_TF.Command & 0x01) == 0x01)
            {
                #region ATA Command Error Handling
                // Each error bit adds its own power of ten, so the decimal digits mirror the bits:
                // 0x05 (abort plus media error) gives 101, and all eight give 11,111,111, which
                // still fits in an int.
                int err = 0;
                if ((CurATA_TF.Feature & 0x01) == 0x01)
                {
                    // Indicates that the command has been aborted because of some error condition or invalid parameter in an input register. This bit is also set when an unsupported command is issued and the command is not recognized by the drive.
                    err += 1;
                }
                if ((CurATA_TF.Feature & 0x02) == 0x02)
                {
                    // Indicates that the drive cannot locate the sector of media specified by the command parameters.
                    err += 10;
                }
                if ((CurATA_TF.Feature & 0x04) == 0x04)
                {
                    // Indicates a media error. This error occurs if the drive encounters an uncorrectable data error while reading.
                    err += 100;
                }
                if ((CurATA_TF.Feature & 0x08) == 0x08)
                {
                    // Indicates that a new disk was inserted for a removable media command.
                    err += 1000;
                }
                if ((CurATA_TF.Feature & 0x10) == 0x10)
                {
                    // This bit has no function in the ATA/ATAPI-8 specification.
                    err += 10000;
                }
                if ((CurATA_TF.Feature & 0x20) == 0x20)
                {
                    // Indicates that the disk is write-protected.
                    err += 100000;
                }
                if ((CurATA_TF.Feature & 0x40) == 0x40)
                {
                    // Used only for the Write DMA Queued command with ATAPI-4 or prior. The specification is not clear how this bit is used with READ/WRITE DMA QUEUED EXT commands.
                    err += 1000000;
                }
                if ((CurATA_TF.Feature & 0x80) == 0x80)
                {
                    // Indicates that an interface CRC error occurred and that the command was aborted as a consequence. The host should retry this command.
                    err += 10000000;
                }
                return err;
                #endregion
            }
            else if ((CurATA_TF.Command & 0x20) == 0x20)
            {
                #region Device Fault
                // Reached only when the error bit is clear; a status with both bits set returns
                // the error code instead.
                return -3;
                #endregion
            }

            return 0;
        }
    }
}
