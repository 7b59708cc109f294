/*
 * Runs a disk speed benchmark by driving the external diskspd tool against a 1 GiB file on a
 * partition of the chosen physical disk. initPT must be called first: it locates the diskspd
 * executable next to the running assembly and picks the partition whose file path CreateFile,
 * ExecuteDiskBench and DeleteFile then share through testFilePath. CreateFile fills that file with
 * random data, each ExecuteDiskBench call builds one diskspd command line and turns its printed
 * output into a number, and DeleteFile removes the file afterwards.
 */
using System;
using System.IO;
using System.Management;
using System.Management.Instrumentation;
using System.Runtime.InteropServices;
using Common;
using System.Reflection;

namespace CrystalDiskMark
{
    class SpeedTest
    {
        public enum Disk_SPD_CMD
        {
            TEST_SEQUENTIAL_READ_MULTI_QT,
            TEST_SEQUENTIAL_WRITE_MULTI_QT,
            TEST_RANDOM_READ_MULTI_QT,
            TEST_RANDOM_WRITE_MULTI_QT,
            TEST_CREATE_FILE
        }

        /////////////////////////////////// Read / Write  /////////////////////////////////
        private const int TESTROUND = 5;

        /// <summary>
        /// 1 GiB (1,073,741,824 bytes), still below int.MaxValue; it is the free space initPT
        /// requires, the size CreateFile writes and the -c file size handed to diskspd.
        /// </summary>
        private const int TESTSIZE = 1 * 1024 * 1024 * 1024;


        const int SEQUENTIALBUFSIZE = (1 * 1024 * 1024);

        // Use by Random Read / Write Test
        const int RANDOMBUFSIZE = (4 * 1024);

        //FILE_FLAG_NO_BUFFERING
        const FileOptions FileFlagNoBuffering = (FileOptions)0x20000000;

        /// <summary>
        /// Empty until initPT finds a partition; every file and benchmark method uses it as it
        /// stands.
        /// </summary>
        private string testFilePath;
        string Diskspd = "";
        Common.Common_Function common = new Common.Common_Function();

        public bool initPT(string phy_disk)
        {
            InitDiskspd();
            string partition_name = "";//default disk
            int PhyNumber = -1;
            // Only the last character of phy_disk is taken as the disk number, so a name ending in
            // 12 resolves to disk 2, and a non-digit last character makes Convert.ToInt16 throw.
            string physimpleString = phy_disk.Substring(phy_disk.Length - 1, 1);
            PhyNumber = Convert.ToInt16(physimpleString);
            testFilePath = "";
            // partition_name is not reset per letter, so the path ends on the highest matching
            // letter with enough room: if D: and F: both belong to the disk and both have space,
            // F: wins, while a later matching letter that is too full clears partition_name but
            // keeps the earlier path.
            for (char driveLetter = 'C'; driveLetter <= 'Z'; driveLetter++)
            {
                if (common.Get_Phy_num(driveLetter) == PhyNumber)
                {
                    partition_name = driveLetter + ":\\";
                    ulong FreeBytesAvailable;
                    ulong TotalNumberOfBytes;
                    ulong TotalNumberOfFreeBytes;
                    Common_Function.GetDiskFreeSpaceEx(partition_name, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes);
                    if ((ulong)TESTSIZE > TotalNumberOfFreeBytes)
                        partition_name = "";
                }

                if (partition_name.Length != 0)
                    testFilePath = partition_name + "SSDScopeTesting.bin";
            }

            if (testFilePath.Length == 0)
                return false;
            else
                return true;
        }

        private void InitDiskspd()
        {
            string currentPath = Assembly.GetExecutingAssembly().Location;
            // Cuts the file name off the assembly path, leaving its folder without a trailing
            // backslash.
            currentPath = currentPath.Substring(0, currentPath.LastIndexOf("\\"));

            if (Environment.Is64BitOperatingSystem)
                Diskspd = currentPath + "\\diskspd\\diskspd64.exe";
            else
                Diskspd = currentPath + "\\diskspd\\diskspd32.exe";
        }

        public void CreateFile()
        {
            IntPtr pWriteBuffer = IntPtr.Zero;
            int blockSize = 4 * 1024 * 1024;

            // Seeds from the low 16 bits of the tick count, so the pattern changes between runs.
            Random random = new Random((int)DateTime.Now.Ticks & 0x0000FFFF);
            pWriteBuffer = Marshal.AllocHGlobal(blockSize);
            for (int i = 0; i < blockSize; i++)
                Marshal.WriteByte(pWriteBuffer, i, (byte)(random.Next() % 256));

            byte[] buffer = new byte[blockSize];
            Marshal.Copy(pWriteBuffer, buffer, 0, blockSize);

            FileOptions dwCreationFlags = FileFlagNoBuffering;
            // Opens without system file caching and with a tiny stream buffer; FileMode.Create
            // truncates any test file left from before.
            FileStream btestFile = new FileStream(testFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 8, dwCreationFlags);

            try
            {
                // TESTSIZE / blockSize = 1 GiB / 4 MiB = 256 writes of the same buffer.
                for (int i = 0; i < TESTSIZE / blockSize; i++)
                {
                    btestFile.Write(buffer, 0, buffer.Length);
                }
            }
            finally
            {
                btestFile.Close();

                Marshal.FreeHGlobal(pWriteBuffer);
            }
        }

        public void DeleteFile()
        {
            if (File.Exists(testFilePath))
                File.Delete(testFilePath);
        }

        /// <summary>
        /// Runs one diskspd pass synchronously and returns its output parsed as a double divided by
        /// 10,000, so an output of 5000000 gives 500; TEST_CREATE_FILE and any other value return
        /// 0.
        /// </summary>
        public double ExecuteDiskBench(Disk_SPD_CMD cmd, bool isATA)
        {
            string arguments = "";
            double result = 0;
            switch (cmd)
            {   
                case Disk_SPD_CMD.TEST_SEQUENTIAL_READ_MULTI_QT:
                    common.writeProcessLog("Sequential Read Multi");
                    // ATA drives read 128 KiB blocks with 32 outstanding I/Os on one thread,
                    // others 1 MiB blocks at depth 1, both for TESTROUND seconds with -w0.
                    if (isATA == true)
                        arguments = string.Format("-b{0}k -d{1} -o32 -t1 -W0 -Suw -w0  {2}", 128, TESTROUND, testFilePath);
                    else
                        arguments = string.Format("-b{0}M -d{1} -o1 -t1 -W0 -Suw -w0  {2}", 1, TESTROUND, testFilePath);
                    result = Convert.ToDouble(common.callCMDSync(Diskspd, arguments))/10/1000;
                    break;
                case Disk_SPD_CMD.TEST_SEQUENTIAL_WRITE_MULTI_QT:
                    common.writeProcessLog("Sequential Write Multi");
                    // The ATA format passes an unused 1 as {2}, so {3} is the path and {4} the
                    // size; the other format puts the size at {2} and the path at {3}.
                    if (isATA == true)
                        arguments = string.Format("-Z{0}K -b{0}k -d{1} -o32 -t1 -W0 -Suw -w100 -c{4} {3}", 128, TESTROUND, 1, testFilePath,TESTSIZE);
                    else
                        arguments = string.Format("-Z{0}M -b{0}M -d{1} -o1 -t1 -W0 -Suw -w100 -c{2} {3}", 1, TESTROUND, TESTSIZE, testFilePath);
                    result = Convert.ToDouble(common.callCMDSync(Diskspd, arguments)) / 10 / 1000;
                    break;
                case Disk_SPD_CMD.TEST_RANDOM_READ_MULTI_QT:
                    common.writeProcessLog("Random Read Multi");
                    arguments = string.Format("-b{0}K -d{1} -r4k -o32 -t1 -W0 -Suw -w0  {2}", 4, TESTROUND, testFilePath);
                    result = Convert.ToDouble(common.callCMDSync(Diskspd, arguments)) / 10 / 1000;
                    break;
                case Disk_SPD_CMD.TEST_RANDOM_WRITE_MULTI_QT:
                    common.writeProcessLog("Random Write Multi");
                    arguments = string.Format("-Z{0}K -b{0}K -d{1} -r4k -o32 -t1 -W0 -Suw -w100 -c{4} {3}", 4, TESTROUND, 1, testFilePath, TESTSIZE);
                    result = Convert.ToDouble(common.callCMDSync(Diskspd, arguments)) / 10 / 1000;
                    break;
                case Disk_SPD_CMD.TEST_CREATE_FILE:
                    common.writeProcessLog("Preparing Test File");
                    arguments = string.Format("-c{0} {1}", TESTSIZE, testFilePath);
                    common.callCMDSync(Diskspd, arguments);
                    break;
                default:
                    break;
            }
            return result;
        }

    }

}
