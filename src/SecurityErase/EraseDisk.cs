/*
 * Runs an ATA security erase on a physical disk, driven by WPF dialogs. Std_SE reads the IDENTIFY
 * DEVICE data and hands the security status byte to Check_Do_SE, which clears an existing password
 * with disable or unlock commands. If the drive is then ready, Do_SE sets a zero password through
 * ATA_Lock and runs erase prepare and erase unit in ATA_Erase. All ATA traffic goes through the
 * shared ata field, and mapping drive letters to disk numbers and launching processes go through
 * common. Most device methods open their own handle from the physical-drive path and close it
 * before returning. Ready_Do_SE and the retry rounds of Std_SE refuse the disk holding the Windows
 * or system directory, and a successful erase restarts the machine.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;


using System.Management;

using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows;
using System.Windows;
using SSDScopeApp.Resources;

namespace SecurityErase
{
    class EraseDisk
    {

        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr memcpy(byte[] dest, byte[] src, int count);
        /// <summary>
        /// Fills a managed byte array through the C runtime; count is in bytes and must not exceed
        /// the array length.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr MemSet(byte[] dest, int c, int count);

        /// <summary>
        /// Returns the number of characters copied into lpBuffer, which Check_System uses to cut
        /// the builder to the path.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern UInt32 GetWindowsDirectory(StringBuilder lpBuffer, UInt32 uSize);
        [DllImport("kernel32.dll")]
        private static extern UInt32 GetSystemDirectory([Out] StringBuilder lpBuffer, UInt32 uSize);

        /// <summary>
        /// Shared by every command method; each method builds fresh TaskFile values, so no register
        /// state carries over between calls.
        /// </summary>
        ATA.ATAClass ata = new ATA.ATAClass();
        Common.Common_Function common = new Common.Common_Function();

        /// <summary>
        /// Values match the bits of the security status byte, the low byte of IDENTIFY word 128,
        /// and are also the codes Check_Do_SE returns. A code of 0 means the drive is ready to
        /// erase.
        /// </summary>
        public enum Security_Status : int
        {
            Security_Expired = 0x10,
            Security_Frozen = 0x08,
            Security_Locked = 0x04,
            Security_Enabled = 0x02,
            Security_Unsupported = 0x01
        }

        /// <summary>
        /// Returns true only if the disk is not the boot or system disk and the user answers Yes.
        /// The prompt lists every drive letter that maps to the disk.
        /// </summary>
        public bool Ready_Do_SE(String model, String phyDisk)
        {
            int phy_dsk_num = -1;
            String disk_name;
            
            disk_name = model;

            // The disk number is the last character of the path, so "\\.\PhysicalDrive3" gives "3"
            // and then 3. A non-digit last character makes Convert.ToInt16 throw.
            String num = phyDisk.Substring(phyDisk.Length - 1, 1);
            phy_dsk_num = Convert.ToInt16(num);

            if (!Check_System(phy_dsk_num))
            {
                string message;
                message = Resources.msg_the_selected_drive + disk_name + Resources.msg_is_the_boot_drive_and_cannot_use_this_function;
                ModernDialog.ShowMessage(message, Resources.error, MessageBoxButton.OK);
                return false;
            }

            char ch = ' ';

            String confirmMessage;

            confirmMessage = Resources.msg_the_selected_drive + "\n" + Resources.msg_drive_volume + " " + disk_name + " : ";
            int cnt = 0;

            // Tests each letter from C to Z, so a disk with volumes C and E produces "C:E:" in the
            // prompt.
            for (ch = 'C'; ch <= 'Z'; ch++)
            {
                if (common.Get_Phy_num(ch) == phy_dsk_num)
                {
                    confirmMessage += ch + ":";
                    cnt++;
                }
            }

            var msgResult = ModernDialog.ShowMessage(confirmMessage + "\n" + Resources.msg_notice_erase_this_drive, "Confirmation", MessageBoxButton.YesNo);
            return msgResult == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Sends command 0xB0 with a caller-chosen feature, a count of 1 and a 512-byte buffer.
        /// Returns 0 on success, -1 if no handle opens, -2 if the call fails and -3 if the device
        /// aborts.
        /// </summary>
        public int Vendor_SE(Byte feature, String phyDisk, String CTL)
        {
            Boolean status = false;

            Byte[] buffer = new Byte[512];
            ATA.ATAClass.TaskFile rTf = new ATA.ATAClass.TaskFile();
            ATA.ATAClass.TaskFile tf = new ATA.ATAClass.TaskFile();

            tf.Feature = feature;
            tf.Count = 1;
            // Only feature 0xE3 also puts 0xFF in the sector number register.
            if (feature == 0xE3)
            {
                tf.Sector_Number_Register = 0xFF;
            }
            // 0x4F and 0xC2 in the cylinder registers, with command 0xB0, form the SMART command
            // signature defined by ATA.
            tf.Cylinder_Low_Register = 0x4F;
            tf.Cylinder_High_Register = 0xC2;
            tf.Command = 0xB0;

            IntPtr hDevice = common.Create_Handle(phyDisk);

            if (hDevice == IntPtr.Zero)
            {
                return -1;
            }

            status = ata.ATACommand(hDevice, ref tf, ref rTf, 512, ref buffer,
                                    true, false, false, false);
            if (status == false)
            {
                ModernDialog.ShowMessage("Erase cmd Failed!!", Resources.error, MessageBoxButton.OK);
                ATA.ATAClass.CloseHandle(hDevice);
                return -2;
            }

            // tf is passed by ref and its Command byte is read back as the status. Bit 0 set is
            // treated as an abort.
            if ((tf.Command & 0x01) == 1)
            {
                ModernDialog.ShowMessage("Erase cmd aborted!!", Resources.error, MessageBoxButton.OK);
                ATA.ATAClass.CloseHandle(hDevice);
                return -3;
            }

            ATA.ATAClass.CloseHandle(hDevice);
            return 0;
        }

        /// <summary>
        /// Loops until the drive is no longer frozen, then erases and restarts, or reports why it
        /// could not. protocol is only passed on to Do_SE.
        /// </summary>
        public void Std_SE(String phyDisk, String modelName, int protocol)
        {
            int state;
            int status;
            byte[] buffer = new byte[512];
            String volume = " ";
            int checkMount = 0;
            int nRound = 0, phy_dsk_num = -1;

            String num = phyDisk.Substring(phyDisk.Length - 1, 1);
            phy_dsk_num = Convert.ToInt16(num);
            String disk_name = modelName;

            do
            {
                // The first pass reads the status with no prompt. Later passes happen only after a
                // frozen result, so they repeat the boot-disk check and ask again, and No ends the
                // method.
                if (nRound > 0)
                {
                    if (!Check_System(phy_dsk_num))
                    {
                        volume = disk_name + Resources.msg_is_the_boot_drive_and_cannot_use_this_function;
                        ModernDialog.ShowMessage(volume, Resources.error, MessageBoxButton.OK);
                        return;
                    }

                    volume = Resources.msg_notice_erase_this_drive + "\n" + Resources.drive + ": " + disk_name + "\n" + Resources.volume + ": ";
                    checkMount = 0;
                    for (char ch = 'C'; ch <= 'Z'; ch++)
                    {
                        if (common.Get_Phy_num(ch) == phy_dsk_num)
                        {
                            volume += ch + ":";
                            checkMount++;
                        }
                    }

                    // A disk with no lettered volume still gets a prompt, with "Not recognized
                    // volume" in place of the letters.
                    if (checkMount == 0)
                    {
                        volume += "Not recognized volume";
                    }

                    var msgResult = ModernDialog.ShowMessage(volume, "Confirmation", MessageBoxButton.YesNo);

                    if (msgResult == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                IntPtr hDevice = common.Create_Handle(phyDisk);
                // Zeroes the buffer so the model-field test below cannot see data left from an
                // earlier round.
                MemSet(buffer, 0, 512);
                ata.idenfityDevice(hDevice, ref buffer);
                bool vendorIdentify = false;
                // Bytes 54 to 92 hold the model number field (IDENTIFY words 27 to 46). If they
                // are all zero, the first read is taken as empty and the DFP variant is tried.
                for (int vI = 54; vI < 93; vI++)
                {
                    if (buffer[vI] != 0)
                    {
                        vendorIdentify = true;
                        break;
                    }
                }

                if (vendorIdentify == false)
                {
                    ata.idenfityDeviceUsingDFP(hDevice, ref buffer);
                }

                ATA.ATAClass.CloseHandle(hDevice);

                // Byte 256 is the low byte of word 128, the security status. For example, 0x09
                // means supported and frozen.
                status = buffer[256];

                // Check_Do_SE can send disable or unlock commands itself. When the drive is frozen
                // it also shows its warning before the next confirmation round.
                state = Check_Do_SE(status, phyDisk);
                nRound++;

            } while (state == (int)Security_Status.Security_Frozen);

            string err_msg = "";
            if (state == 0)
            {
                int erase_result = Do_SE(phyDisk, protocol);

                // Only -2 and 0 get a dialog. The codes -1, -3 (from ATA_Erase) and -10 (from
                // Do_SE) end the method with no message.
                if (erase_result == -2)
                {
                    ModernDialog.ShowMessage(Resources.msg_secure_erase_failed, Resources.msg_ActionFail, System.Windows.MessageBoxButton.OK);
                }
                else if (erase_result == 0)
                {
                    System.Windows.MessageBoxResult result = ModernDialog.ShowMessage(Resources.msg_secure_erase_complete, "Success", MessageBoxButton.OK);

                    // Once OK is pressed, the machine restarts at once with a forced shutdown and
                    // no further prompt.
                    if (result.ToString() == "OK")
                    {
                        String target_application = "cmd.exe";
                        String target_params = "/c shutdown -f -r -t 0";

                        common.Call_External_Execution(target_application, target_params, "", "");
                    }
                }
            }
            else
            {
                // state can only be 0 or one of the enum values, so every nonzero case gets a name
                // here.
                switch (state)
                {
                    case (int)Security_Status.Security_Frozen:
                        err_msg = "Security_Frozen";
                        break;
                    case (int)Security_Status.Security_Locked:
                        err_msg = "Security_Locked";
                        break;
                    case (int)Security_Status.Security_Enabled:
                        err_msg = "Security_Enabled";
                        break;
                    case (int)Security_Status.Security_Unsupported:
                        err_msg = "Security_Unsupported";
                        break;
                    case (int)Security_Status.Security_Expired:
                        err_msg = "Security_Expired";
                        break;
                }

                ModernDialog.ShowMessage(Resources.msg_secure_erase_check_failed + "\n" + err_msg, Resources.msg_ActionFail, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Variant that uses the caller's handle and never closes it. Word 0 of the data block is
        /// zero, and the abort check still runs after a failed call.
        /// </summary>
        public bool ATA_Disable_PW(String phyDisk, IntPtr handle)
        {
            Boolean status = false;
            Byte[] buffer = new Byte[512];
            // 33 bytes are allocated but only the first 32 are set and copied.
            Byte[] password = new Byte[33];
            ATA.ATAClass.TaskFile rTf = new ATA.ATAClass.TaskFile();
            ATA.ATAClass.TaskFile tf = new ATA.ATAClass.TaskFile();

            // The password is 32 zero bytes. It must match the one ATA_Lock sets, or the disable
            // step fails.
            MemSet(password, 0x00, 32);
            MemSet(buffer, 0, 512);
            buffer[0] = 0;
            buffer[1] = 0;
            // The password goes into bytes 2 to 33 (words 1 to 16), after the two bytes of word 0.
            for (int i = 0; i < 32; i++)
            {
                buffer[2 + i] = password[i];
            }

            // 0xF6 is the ATA SECURITY DISABLE PASSWORD command, which sends this 512-byte block
            // to the device.
            tf.Command = 0xF6;

            status = ata.ATACommand(handle, ref tf, ref rTf, 512, ref buffer,
                                    false, false, false, false);

            if (status == false)
            {
                ModernDialog.ShowMessage("Disable cmd Failed!!", Resources.error, MessageBoxButton.OK);
            }

            if ((tf.Command & 0x01) == 1)
            {
                ModernDialog.ShowMessage("Disable cmd aborted!!", Resources.error, MessageBoxButton.OK);
                return false;
            }

            return status;
        }

        /// <summary>
        /// Opens its own handle and closes it on every path after opening. Returns false if no
        /// handle opens, the call fails or the device aborts.
        /// </summary>
        public bool ATA_Disable_PW(String phyDisk)
        {
            Boolean status = false;

            Byte[] buffer = new Byte[512];
            Byte[] password = new Byte[33];
            ATA.ATAClass.TaskFile rTf = new ATA.ATAClass.TaskFile();
            ATA.ATAClass.TaskFile tf = new ATA.ATAClass.TaskFile();

            MemSet(password, 0x00, 32);
            // Fills the block with 0xFF first, so bytes 34 to 511 stay 0xFF. Byte 1 = 0x01 sets
            // bit 8 of word 0.
            MemSet(buffer, 0xFF, 512);
            buffer[0] = 0;
            buffer[1] = 0x01;
            for (int i = 0; i < 32; i++)
            {
                buffer[2 + i] = password[i];
            }

            tf.Command = 0xF6;

            // Opens the disk with full access and shared read and write, unbuffered. Failure is
            // detected only as IntPtr.Zero.
            IntPtr hDevice = ATA.ATAClass.CreateFile(phyDisk,
                          ATA.ATAClass.EFileAccess.GenericAll,
                          ATA.ATAClass.EFileShare.Read | ATA.ATAClass.EFileShare.Write,
                          IntPtr.Zero,
                          ATA.ATAClass.ECreationDisposition.OpenExisting,
                          ATA.ATAClass.EFileAttributes.NoBuffering | ATA.ATAClass.EFileAttributes.RandomAccess,
                          IntPtr.Zero);

            if (hDevice == IntPtr.Zero)
            {
                return status;
            }

            status = ata.ATACommand(hDevice, ref tf, ref rTf, 512, ref buffer,
                         false, false, false, false);

            if (status == false)
            {
                ModernDialog.ShowMessage("Disable cmd Failed!!", Resources.error, MessageBoxButton.OK);
            }

            if ((tf.Command & 0x01) == 1)
            {
                ModernDialog.ShowMessage("Disable cmd aborted!!", Resources.error, MessageBoxButton.OK);
                ATA.ATAClass.CloseHandle(hDevice);
                return false;
            }

            ATA.ATAClass.CloseHandle(hDevice);
            return status;
        }

        /// <summary>
        /// SECURITY UNLOCK (0xF2) uses the same 32-byte password. Word 0 is zero here, unlike
        /// in the disable call.
        /// </summary>
        public bool ATA_Unlock(String phyDisk)
        {
            Boolean status = false;

            Byte[] buffer = new Byte[512];
            Byte[] password = new Byte[33];
            ATA.ATAClass.TaskFile rTf = new ATA.ATAClass.TaskFile();
            ATA.ATAClass.TaskFile tf = new ATA.ATAClass.TaskFile();

            MemSet(password, 0x00, 32);
            MemSet(buffer, 0xFF, 512);
            buffer[0] = 0;
            buffer[1] = 0x00;
            for (int i = 0; i < 32; i++)
            {
                buffer[2 + i] = password[i];
            }

            tf.Command = 0xF2;

            IntPtr hDevice = ATA.ATAClass.CreateFile(phyDisk,
                          ATA.ATAClass.EFileAccess.GenericAll,
                          ATA.ATAClass.EFileShare.Read | ATA.ATAClass.EFileShare.Write,
                          IntPtr.Zero,
                          ATA.ATAClass.ECreationDisposition.OpenExisting,
                          ATA.ATAClass.EFileAttributes.NoBuffering | ATA.ATAClass.EFileAttributes.RandomAccess,
                          IntPtr.Zero);

            if (hDevice == IntPtr.Zero)
            {
                return status;
            }

            status = ata.ATACommand(hDevice, ref tf, ref rTf, 512, ref buffer,
                                    false, false, false, false);

            if (status == false)
            {
                ModernDialog.ShowMessage("Unlock cmd Failed!!", Resources.error, MessageBoxButton.OK);
            }

            if ((tf.Command & 0x01) == 1)
            {
                ModernDialog.ShowMessage("Unlock cmd aborted!!", Resources.error, MessageBoxButton.OK);
                ATA.ATAClass.CloseHandle(hDevice);
                return false;
            }

            ATA.ATAClass.CloseHandle(hDevice);
            return status;
        }

        /// <summary>
        /// Sets a password of 32 zero bytes so the erase in ATA_Erase can supply the same one.
        /// Returns false with no dialog on failure, which Do_SE turns into -10.
        /// </summary>
        public bool ATA_Lock(String phyDisk)
        {
            Boolean status = false;

            Byte[] buffer = new Byte[512];
            Byte[] password = new Byte[33];
            ATA.ATAClass.TaskFile rTf = new ATA.ATAClass.TaskFile();
            ATA.ATAClass.TaskFile tf = new ATA.ATAClass.TaskFile();

            // Waits one second before opening the disk.
            System.Threading.Thread.Sleep(1000);

            MemSet(password, 0x00, 32);
            MemSet(buffer, 0x00, 512);
            buffer[0] = 0;
            buffer[1] = 0x01;
            for (int i = 0; i < 32; i++)
            {
                buffer[2 + i] = password[i];
            }

            tf.Devic_Register = 0xA0;
            // 0xF1 is the ATA SECURITY SET PASSWORD command. The block carries word 0 = 0x0100
            // (byte 1 = 0x01), the zero password, and zeros after it.
            tf.Command = 0xF1;

            IntPtr hDevice = ATA.ATAClass.CreateFile(phyDisk,
                          ATA.ATAClass.EFileAccess.GenericAll,
                          ATA.ATAClass.EFileShare.Read | ATA.ATAClass.EFileShare.Write,
                          IntPtr.Zero,
                          ATA.ATAClass.ECreationDisposition.OpenExisting,
                          ATA.ATAClass.EFileAttributes.NoBuffering | ATA.ATAClass.EFileAttributes.RandomAccess,
                          IntPtr.Zero);

            if (hDevice == IntPtr.Zero)
            {
                return status;
            }

            status = ata.ATACommand(hDevice, ref tf, ref rTf, 512, ref buffer,
                                    false, false, false, false);

            ATA.ATAClass.CloseHandle(hDevice);
            // The handle is closed, then a half-second wait runs before the result is checked and
            // returned.
            System.Threading.Thread.Sleep(500);

            if ((tf.Command & 0x01) == 1)
            {
                return false;
            }

            return status;
        }

        /// <summary>
        /// Sends erase prepare and erase unit on one handle. Returns 0 on success, -1 with no
        /// handle, -2 if either call fails and -3 if erase unit aborts.
        /// </summary>
        public int ATA_Erase(String phyDisk, int protocol)
        {
            Boolean status = false;

            Byte[] buffer = new Byte[512];
            Byte[] password = new Byte[33];
            ATA.ATAClass.TaskFile rTf = new ATA.ATAClass.TaskFile();
            ATA.ATAClass.TaskFile tf = new ATA.ATAClass.TaskFile();

            tf.Devic_Register = 0xA0;
            tf.Command = 0xF3;

            IntPtr hDevice = ATA.ATAClass.CreateFile(phyDisk,
                          ATA.ATAClass.EFileAccess.GenericAll,
                          ATA.ATAClass.EFileShare.Read | ATA.ATAClass.EFileShare.Write,
                          IntPtr.Zero,
                          ATA.ATAClass.ECreationDisposition.OpenExisting,
                          ATA.ATAClass.EFileAttributes.NoBuffering | ATA.ATAClass.EFileAttributes.RandomAccess,
                          IntPtr.Zero);

            if (hDevice == IntPtr.Zero)
            {
                return -1;
            }

            // Erase prepare moves no data: the length is 0 and the last flag is true, unlike the
            // data-carrying calls.
            status = ata.ATACommand(hDevice, ref tf, ref rTf, 0, ref buffer,
                                    false, false, false, true);

            if (status == false)
            {
                ModernDialog.ShowMessage("Erase Prepare cmd Failed!!", Resources.error, MessageBoxButton.OK);
                ATA.ATAClass.CloseHandle(hDevice);
                return -2;
            }

            ATA.ATAClass.TaskFile rTf2 = new ATA.ATAClass.TaskFile();
            ATA.ATAClass.TaskFile tf2 = new ATA.ATAClass.TaskFile();

            // Waits one second between erase prepare and erase unit.
            System.Threading.Thread.Sleep(1000);

            MemSet(password, 0x00, 32);
            // The zeroed block gives word 0 = 0 and a password of 32 zero bytes, which matches the
            // password ATA_Lock set. 0xF4 is the ATA SECURITY ERASE UNIT command.
            MemSet(buffer, 0x00, 512);
            tf2.Devic_Register = 0xA0;
            tf2.Command = 0xF4;

            status = ata.ATACommand(hDevice, ref tf2, ref rTf2, 512, ref buffer,
                                    false, false, false, false);
            if (status == false)
            {
                ATA.ATAClass.CloseHandle(hDevice);
                return -2;
            }

            // The abort bit is checked only for erase unit. For erase prepare, only a failed call
            // is caught.
            if ((tf2.Command & 0x01) == 1)
            {
                ATA.ATAClass.CloseHandle(hDevice);
                return -3;
            }

            ATA.ATAClass.CloseHandle(hDevice);
            return 0;
        }

        /// <summary>
        /// Sends command 0xB0 with feature 0xE0 and the SMART signature, moving no data. It returns
        /// the same codes as ATA_Erase, and only a failed call shows a dialog.
        /// </summary>
        public int ATA_ForceErase(String phyDisk, int protocol)
        {
            Boolean status = false;

            Byte[] buffer = new Byte[512];
            ATA.ATAClass.TaskFile rTf = new ATA.ATAClass.TaskFile();
            ATA.ATAClass.TaskFile tf = new ATA.ATAClass.TaskFile();

            tf.Feature = 0xE0;
            tf.Cylinder_Low_Register = 0x4F;
            tf.Cylinder_High_Register = 0xC2;
            tf.Command = 0xB0;

            IntPtr hDevice = ATA.ATAClass.CreateFile(phyDisk,
                          ATA.ATAClass.EFileAccess.GenericAll,
                          ATA.ATAClass.EFileShare.Read | ATA.ATAClass.EFileShare.Write,
                          IntPtr.Zero,
                          ATA.ATAClass.ECreationDisposition.OpenExisting,
                          ATA.ATAClass.EFileAttributes.NoBuffering | ATA.ATAClass.EFileAttributes.RandomAccess,
                          IntPtr.Zero);

            if (hDevice == IntPtr.Zero)
            {
                return -1;
            }

            status = ata.ATACommand(hDevice, ref tf, ref rTf, 0, ref buffer,
                        false, false, false, true);

            if (status == false)
            {
                ModernDialog.ShowMessage("Erase Prepare cmd Failed!!", Resources.error, MessageBoxButton.OK);
                ATA.ATAClass.CloseHandle(hDevice);
                return -2;
            }

            if ((tf.Command & 0x01) == 1)
            {
                ATA.ATAClass.CloseHandle(hDevice);
                return -3;
            }

            ATA.ATAClass.CloseHandle(hDevice);
            return 0;
        }

        /// <summary>
        /// Turns the status byte into a code, checking in this order: unsupported, frozen, expired,
        /// enabled, locked. For example, 0x00 gives Unsupported, 0x0B gives Frozen, 0x11 gives
        /// Expired, and 0x01 (supported, no password) gives 0 with no command sent.
        /// </summary>
        public int Check_Do_SE(int status, String phyDisk)
        {
            int securityState = 0;

            if ((status & 0x01) > 0) //support
            {
                if ((status & 0x08) > 0)  //froze
                {
                    securityState = (int)Security_Status.Security_Frozen;

                    ModernDialog.ShowMessage(Resources.msg_disk_frozen_warning, Resources.error, MessageBoxButton.OK);
                }
                else if ((status & 0x10) > 0)
                {
                    securityState = (int)Security_Status.Security_Expired;
                }
                else if (((status & 0x02) > 0) && ((status & 0x04) == 0))  //enabled
                {
                    if (!(ATA_Disable_PW(phyDisk)))
                    {
                        securityState = (int)Security_Status.Security_Locked;
                    }
                }
                else if (((status & 0x02) > 0) && ((status & 0x04) > 0))  //locked
                {
                    if (!(ATA_Unlock(phyDisk)))
                    {
                        securityState = (int)Security_Status.Security_Locked;
                    }

                    if (!(ATA_Disable_PW(phyDisk)))
                    {
                        securityState = (int)Security_Status.Security_Locked;
                    }
                }
            }
            else
            {
                securityState = (int)Security_Status.Security_Unsupported;
            }

            return securityState;
        }

        /// <summary>
        /// Sets the zero password, then erases. A lock failure returns -10 and skips the erase;
        /// otherwise it returns ATA_Erase's code.
        /// </summary>
        public int Do_SE(String phyDisk, int protocol)
        {
            int result = 0;

            if (!ATA_Lock(phyDisk))
            {
                result = -10;
            }
            else
            {
                result = ATA_Erase(phyDisk, protocol);
            }

            return result;
        }

        /// <summary>
        /// Returns false if the drive letter of the Windows directory or of the system directory
        /// maps to a negative disk number or to phy_disk_num. For example, C:\Windows on disk 0
        /// makes disk 0 return false.
        /// </summary>
        public bool Check_System(int phy_disk_num)
        {
            int ret;
            StringBuilder sb = new StringBuilder(255);

            UInt32 res;
            res = GetWindowsDirectory(sb, 255);
            // res is the number of characters written, so the string holds just the path, and its
            // first character is the drive letter.
            string wPath = sb.ToString(0, (int)res);
            char[] charArray = wPath.ToCharArray();
            ret = common.Get_Phy_num(charArray[0]);
            if ((ret < 0) || (ret == phy_disk_num))
            {
                return false;
            }

            StringBuilder sbSystem = new StringBuilder(255);
            res = GetSystemDirectory(sbSystem, 255);
            string sPath = sbSystem.ToString(0, (int)res);
            charArray = sPath.ToCharArray();
            ret = common.Get_Phy_num(charArray[0]);
            if ((ret < 0) || (ret == phy_disk_num))
            {
                return false;
            }

            return true;
        }

    }
}
