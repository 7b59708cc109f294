/*
 * Tests the drive logic of the page-based screens. DrvInfo.DefinedSetting is checked for decoding
 * SMART data against the controller table and for filling the health outputs and a static erase
 * counter. Parse_Interface is checked for taking the SATA generations from the identify words.
 * CrystalInfoParser's private DoParsing is checked on a report written to a temp file. Unbuilt
 * skips the constructors and sets only the private fields these methods read.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace SSDScopeApp.Tests
{
    /// <summary>
    /// The page-based screens' drive logic. DrvInfo and CrystalInfoParser probe Windows when they
    /// are built, so the tests make them without their constructors and give them what the
    /// method under test reads.
    /// </summary>
    public class PageScreensTests
    {
        [Fact]
        public void DrvInfoDecodesTheSmartTableAndKeepsTheHealthCounters()
        {
            // Only the common field is set; every other field of the DrvInfo is left null or zero.
            GetDriveInfo.DrvInfo drvInfo = Unbuilt<GetDriveInfo.DrvInfo>(("common", new Common.Common_Function()));
            byte[] buffer = new byte[512];
            // The buffer has no entry for 0xA9, which the table lists.
            DriveStatusTests.AddAttribute(buffer, 0, 0x09, 1234);
            DriveStatusTests.AddAttribute(buffer, 1, 0xA7, 150);
            DriveStatusTests.AddAttribute(buffer, 2, 0xC2, 41);
            // The 16-slot arrays are replaced through the refs; afterwards each holds four
            // elements, one for each table row.
            string[] list = new string[16], id = new string[16], feature = new string[16], content = new string[16];
            string health = "", healthType = "", eraseType = "";

            bool found = drvInfo.DefinedSetting("SM2258", "S0T1", ModelXml.Text, "TS256GSSD230S", buffer, ref list, ref id, ref feature, ref content,
                new[] { "SLC100" }, new[] { "SSD230S" }, new string[0], ref health, ref healthType, ref eraseType, false);

            Assert.True(found);
            // The ids lose their "0x" prefix and keep the table's order, and the content for the
            // missing 0xA9 entry is null.
            Assert.Equal(new[] { "09", "A9", "C2", "A7" }, id);
            Assert.Equal(new[] { "1234", null, "41", "150" }, content);
            // Health is the Average Erase Count raw value, the flash type is TLC because the model
            // is matched through the second list, and the erase type comes from the table's Erase
            // element.
            Assert.Equal(("150", "TLC", "SE"), (health, healthType, eraseType));
            // The erase count is also stored in a static, so it stays after the test.
            Assert.Equal(150, global_var.AveEraseCounts);
        }

        [Fact]
        public void InterfaceComesFromIdentifyWords76And77OrIsUsbForAPortableModel()
        {
            GetDriveInfo.DrvInfo drvInfo = Unbuilt<GetDriveInfo.DrvInfo>(("common", new Common.Common_Function()));
            byte[] id = new byte[512];
            // Word n lies at bytes 2n and 2n + 1, low byte first, so word 76 starts at byte 152
            // and word 77 at byte 154.
            id[152] = 0x0E;   // word 76: SATA 1, 2 and 3 supported
            id[154] = 0x04;   // word 77: SATA 2 negotiated
            string support = "", current = "";

            drvInfo.Parse_Interface("TS256GSSD230S", id, ref support, ref current);
            Assert.Equal(("SATA-3", "SATA-2"), (support, current));
            // The same identify words give USB for this model, so the model name is checked before
            // the words are used.
            drvInfo.Parse_Interface("TS1TESD310C", id, ref support, ref current);
            Assert.Equal(("USB", "USB"), (support, current));
        }

        [Fact]
        public void CrystalDiskInfoReportIsParsedPerDisk()
        {
            string report = Path.Combine(Path.GetTempPath(), "DiskInfoX64-" + Path.GetRandomFileName() + ".txt");
            // The report has a disk list, then one section per disk with key-value lines, followed
            // by IDENTIFY_DEVICE words and SMART_READ_DATA bytes in hex rows.
            File.WriteAllLines(report, new[]
            {
                "CrystalDiskInfo report",
                "-- Disk List ---------------------------------------------------------------",
                " (1) TS256GSSD230S : 256.0 GB [1/0/0, pd1] - sm",
                "",
                "----------------------------------------------------------------------------",
                " (1) TS256GSSD230S",
                "----------------------------------------------------------------------------",
                "           Model : TS256GSSD230S",
                "        Firmware : S0T1",
                "   Serial Number : G123456789",
                "       Interface : Serial ATA",
                "",
                "-- IDENTIFY_DEVICE ---------------------------------------------------------",
                "        0    1    2",
                "000: 0040 3FFF C837",
                "",
                "-- SMART_READ_DATA ---------------------------------------------------------",
                "    +0 +1 +2 +3",
                "000: 10 00 01 32",
                ""
            });
            // DoParsing stores each disk in DiskInfoDict, so an empty dictionary has to be given
            // to it.
            CrystalInfoParser parser = Unbuilt<CrystalInfoParser>(("DiskInfoDict", new Dictionary<string, CrystalDiskInfo>()));

            typeof(CrystalInfoParser).GetMethod("DoParsing", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(parser, new object[] { report });
            File.Delete(report);

            CrystalDiskInfo disk = Assert.Single(parser.GetDiskInfos()).Value;
            // Disk 1 of the list is reported as \\.\PHYSICALDRIVE1, and the spaces are taken out
            // of "Serial ATA".
            Assert.Equal((@"\\.\PHYSICALDRIVE1", "TS256GSSD230S", "S0T1", "G123456789", "SerialATA"),
                (disk.PhysicalDrive, disk.Model, disk.Firmware, disk.Serial_Number, disk.Interface));
            // The identify words are split low byte first: 0040 gives 40 00, 3FFF gives FF 3F and
            // C837 gives 37 C8, while the SMART bytes are kept as listed.
            Assert.Equal(new byte[] { 0x40, 0x00, 0xFF, 0x3F, 0x37, 0xC8 }, disk.ID_Table);
            Assert.Equal(new byte[] { 0x10, 0x00, 0x01, 0x32 }, disk.SMART_Table);
        }

        /// <summary>
        /// GetUninitializedObject runs no constructor and no field initializers. Each pair names a
        /// private instance field, which is set by reflection, and a name that does not exist makes
        /// GetField return null, so the SetValue call throws.
        /// </summary>
        private static T Unbuilt<T>(params (string field, object value)[] fields)
        {
            T instance = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            foreach ((string field, object value) in fields)
                typeof(T).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(instance, value);
            return instance;
        }
    }
}
