using System;
using Common;
using ATA;

namespace ScanDiskFunction
{
    class ScanDisk
    {
        Common_Function common = new Common_Function();


        //ATALib
        ATAClass ata = new ATAClass();

        /// <summary>
        /// 128 sectors (64 KiB) a read, the size the pass-through read always transfers.
        /// </summary>
        public const int SectorsPerRead = 128;

        /// <summary>
        /// Reads the drive from LBA 0 to maxLBA, every step-th block of SectorsPerRead sectors,
        /// through SCSI ATA pass-through for USB drives. Returns 0 when every read passed (or the
        /// scan was stopped), else the first failed read's code (-3 drive fault).
        /// </summary>
        public int ScanDrive(IntPtr handle, ulong maxLBA, ulong step, bool viaSCSI, Func<bool> stopRequested, Action<int> reportProgress)
        {
            byte[] buffer = new byte[512 * SectorsPerRead];
            for (ulong lba = 0; lba < maxLBA; lba += SectorsPerRead * step)
            {
                if (stopRequested()) return 0;
                int result = viaSCSI ? ScsiReadDMA(handle, lba, buffer, (ulong)buffer.Length) : ReadDMA(handle, lba, buffer, (ulong)buffer.Length);
                if (result != 0) return result;
                reportProgress((int)(lba * 100 / maxLBA));
            }
            return 0;
        }

        /// <summary>
        /// Issues ATA READ DMA (0xC8) in 28-bit LBA mode. The count register is a byte, so
        /// BufferSize / 512 must be between 1 and 255 sectors; 256 sectors would wrap to 0. LBA
        /// bits 24-27 go in the device register's low nibble.
        /// </summary>
        public int ReadDMA(IntPtr handle, ulong LBA, byte[] DataBuffer, ulong BufferSize)
        {
            ATAClass.TaskFile tf;
            tf = new ATAClass.TaskFile();
            ATAClass.TaskFile rtf;
            rtf = new ATAClass.TaskFile();

            tf.Feature = 0;
            //Sector Count
            tf.Count = (byte)(BufferSize / 512);
            //LBA                
            tf.Sector_Number_Register = (byte)(LBA & 0xff);
            tf.Cylinder_Low_Register = (byte)((LBA >> 8) & 0xff);
            tf.Cylinder_High_Register = (byte)((LBA >> 16) & 0xff);
            tf.Devic_Register = (byte)(0x40 | ((LBA >> 24) & 0x0F));
            //CMD 0xC8 = Read DMA;0xCA = Write DMA;0xEC = Device Identify
            tf.Command = 0xC8;
            tf.Reserved = 0;
            // This returns -1 if the IOCTL fails. Otherwise tf is inspected for the status bits
            // after the call.
            bool IOCTL_Pass = ata.ATACommand(handle, ref tf, ref rtf, (int)BufferSize, ref DataBuffer, true, true, false, false);
            //If command fail
            if (IOCTL_Pass == false)
            {
                return -1;
            }
            // Bit 0 of the status (ERR) set means each error-register bit is encoded as one
            // decimal digit. For example, bits 0x04 and 0x10 give 10100.
            if ((tf.Command & 0x01) == 0x01)
            {
                int ErrVal = 0;
                if ((tf.Feature & 0x01) == 0x01) ErrVal++;
                if ((tf.Feature & 0x02) == 0x02) ErrVal += 10;
                if ((tf.Feature & 0x04) == 0x04) ErrVal += 100;
                if ((tf.Feature & 0x08) == 0x08) ErrVal += 1000;
                if ((tf.Feature & 0x10) == 0x10) ErrVal += 10000;
                if ((tf.Feature & 0x20) == 0x20) ErrVal += 100000;
                if ((tf.Feature & 0x40) == 0x40) ErrVal += 1000000;
                if ((tf.Feature & 0x80) == 0x80) ErrVal += 10000000;
                return ErrVal;
            }
            // Status bit 0x20 returns -3.
            if ((tf.Command & 0x20) == 0x20)
            {
                return -3;
            }
            return 0;
        }

        /// <summary>
        /// Sends the same READ DMA through a 16-byte ATA PASS-THROUGH (0x85) CDB. Byte 13 is the
        /// device register and byte 14 the command. The transfer length is fixed at 65536 bytes
        /// regardless of BufferSize.
        /// </summary>
        public int ScsiReadDMA(IntPtr handle, ulong LBA, byte[] DataBuffer, ulong BufferSize)
        {
            byte[] cmd = new byte[16];
            cmd[0] = 0x85;
            cmd[1] = 0x08;
            cmd[2] = 0x0E;
            cmd[3] = 0x00;
            cmd[4] = 0x00;
            cmd[5] = 0x00;
            cmd[6] = (byte)(BufferSize / 512);
            cmd[7] = 0x00;
            //LBA                
            cmd[8] = (byte)(LBA & 0xff);    
            cmd[9] = 0x00;
            cmd[10] = (byte)((LBA >> 8) & 0xff);
            cmd[11] = 0x00;
            cmd[12] = (byte)((LBA >> 16) & 0xff);           
            cmd[13] = (byte)(0x40 | ((LBA >> 24) & 0x0F));
            cmd[14] = 0xC8;            
            cmd[15] = 0x00;

            bool IOCTL_Pass = ata.SCSICommand(handle, 16, cmd, 65536,ref DataBuffer, ATAClass.SCSI_IOCTL_DATA_IN);
            //If command fail
            if (IOCTL_Pass == false)
            {
                return -1;
            }
            // The status is checked in the CDB array passed in, using the same decimal-digit
            // encoding as ReadDMA.
            if ((cmd[4] & 0x01) == 0x01)
            {
                int ErrVal = 0;
                if ((cmd[4] & 0x01) == 0x01) ErrVal++;
                if ((cmd[4] & 0x02) == 0x02) ErrVal += 10;
                if ((cmd[4] & 0x04) == 0x04) ErrVal += 100;
                if ((cmd[4] & 0x08) == 0x08) ErrVal += 1000;
                if ((cmd[4] & 0x10) == 0x10) ErrVal += 10000;
                if ((cmd[4] & 0x20) == 0x20) ErrVal += 100000;
                if ((cmd[4] & 0x40) == 0x40) ErrVal += 1000000;
                if ((cmd[4] & 0x80) == 0x80) ErrVal += 10000000;
                return ErrVal;
            }
            if ((cmd[4] & 0x20) == 0x20)
            {
                return -3;
            }
            return 0;
        }
    }
}
