/*
 * Checks the pure steps behind a drive scan, using byte buffers built by hand and the ModelXml
 * text, with no drive attached. The steps covered are reading the supported model lists, matching
 * identify data against them, and decoding NVMe and ATA SMART buffers against a controller's
 * table. The tests also cover the controller fallback, Fahrenheit conversion, the health
 * percentage rules, and AppUpdate's private version comparison. AddAttribute writes ATA SMART
 * entries and is reused by PageScreensTests.
 */
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace SSDScopeApp.Tests
{
    /// <summary>
    /// The drive list, the SMART table and the status gauges: XmlParsingClass and Utilities
    /// rules that MainWindow's scan rests on.
    /// </summary>
    public class DriveStatusTests
    {
        [Fact]
        public void SupportedModelsAndControllersComeFromTheModelXml()
        {
            string[] standard = null, customized = null;
            // Both lists come back in document order from the Standard and Customized elements.
            XmlParsingClass.GetStdProductList(ref standard, ModelXml.Text);
            XmlParsingClass.GetCusProductList(ref customized, ModelXml.Text);

            Assert.Equal(new[] { "SSD230S", "MTE220S" }, standard);
            Assert.Equal(new[] { "CUS100" }, customized);
            // A controller counts as supported when the XML has a CTL element with that name.
            Assert.True(XmlParsingClass.isControllerSupport("NVMECTL", ModelXml.Text));
            Assert.False(XmlParsingClass.isControllerSupport("JMF999", ModelXml.Text));
        }

        [Fact]
        public void IdentifyDataIsMatchedAgainstTheSupportedModels()
        {
            Common.Common_Function common = new Common.Common_Function();
            // The standard list holds a null slot, and the match still succeeds for SSD230S.
            string[] standard = { "SSD230S", null };
            string[] customized = { "CUS100" };
            string model = string.Empty;

            byte[] ata = new byte[512];
            string ataModel = "TS256GSSD230S";
            // The ATA model field begins at byte 54 and stores each pair of characters swapped: i
            // ^ 1 sends 'T' (i = 0) to byte 55 and 'S' (i = 1) to byte 54.
            for (int i = 0; i < ataModel.Length; i++) ata[54 + (i ^ 1)] = (byte)ataModel[i];   // two characters a word, swapped
            Assert.True(common.CheckCmdAndFilterProduct(ata, null, standard, customized, ref model));
            Assert.Equal("TS256GSSD230S", model);

            byte[] nvme = new byte[4096];
            // The NVMe model number starts at byte 24 as plain ASCII, with no byte swapping; it
            // matches through the customized list.
            System.Text.Encoding.ASCII.GetBytes("TS1TCUS100").CopyTo(nvme, 24);
            Assert.True(common.NVME_CheckCmdAndFilterProduct(nvme, null, standard, customized, ref model));
            Assert.Equal("TS1TCUS100", model);

            // The same ATA bytes read at the NVMe offsets give no supported model.
            Assert.False(common.NVME_CheckCmdAndFilterProduct(ata, null, standard, customized, ref model));
            // An all-zero identify buffer with an empty standard entry gives false.
            Assert.False(common.CheckCmdAndFilterProduct(new byte[512], null, new[] { "" }, customized, ref model));
        }

        [Fact]
        public void NVMeSmartTableIsDecodedFromTheBuffer()
        {
            byte[] buffer = new byte[512];
            // In the NVMe health log, bytes 1 and 2 hold the composite temperature in kelvin, low
            // byte first: 0x013E = 318.
            buffer[1] = 0x3E; buffer[2] = 0x01;     // 318 K
            buffer[3] = 100;                         // available spare
            buffer[5] = 3;                           // percentage used
            buffer[32] = 0x10; buffer[33] = 0x27;    // data units read, little-endian
            string controller = "NVMECTL";
            List<SMARTItem> items = new List<SMARTItem>();

            bool supported = XmlParsingClass.ParseDiskSMART(@"\\.\PHYSICALDRIVE1", InterfaceType.NVMe, false, ref controller, "1.0", "MTE220S",
                buffer, new XmlInfo { xmlContent = ModelXml.Text }, ref items);

            Assert.True(supported);
            // One item is given for each of the 17 rows in the NVMECTL table, whatever the buffer
            // holds.
            Assert.Equal(17, items.Count);
            // 318 K less 273 gives the 45 shown for the temperature.
            Assert.Equal(("0x02", "Composite Temperature", "45"), (items[1].id, items[1].feature, items[1].content));
            Assert.Equal("100", items[2].content);
            Assert.Equal("3", items[4].content);
            // Bytes 32 and 33 hold 0x2710, which is 10000 data units read.
            Assert.Equal("10000", items[5].content);
        }

        [Fact]
        public void AtaSmartAttributesAreMatchedByIdForSmiControllers()
        {
            byte[] buffer = new byte[512];
            // Attribute entries are 12 bytes from offset 2: id, flags, current, worst, raw value.
            AddAttribute(buffer, 0, 0xC2, 40);
            AddAttribute(buffer, 1, 0x09, 1234);
            AddAttribute(buffer, 2, 0xA9, 97);
            AddAttribute(buffer, 3, 0xA7, 150);
            string controller = "SM2258";
            List<SMARTItem> items = new List<SMARTItem>();

            XmlParsingClass.ParseDiskSMART(@"\\.\PHYSICALDRIVE0", InterfaceType.SATA, false, ref controller, "S0T1", "SSD230S",
                buffer, new XmlInfo { xmlContent = ModelXml.Text }, ref items);

            // The values follow the SM2258 table order in ModelXml (0x09, 0xA9, 0xC2, 0xA7), not
            // the order of the entries in the buffer (0xC2, 0x09, 0xA9, 0xA7).
            Assert.Equal(new[] { "1234", "97", "40", "150" }, items.ConvertAll(item => item.content));
        }

        [Fact]
        public void UnknownControllerInAnEnclosureFallsBackToSata()
        {
            string controller = "RTK9210";
            List<SMARTItem> items = new List<SMARTItem>();

            bool supported = XmlParsingClass.ParseDiskSMART(@"\\.\PHYSICALDRIVE2", InterfaceType.SCSI, true, ref controller, "1.0", "X",
                new byte[512], new XmlInfo { xmlContent = ModelXml.Text }, ref items);

            // An unknown controller passed with the SCSI interface and a true flag is rewritten to
            // SATACTL. ModelXml has no table for SATACTL, so the result is false and no items are
            // given.
            Assert.False(supported);
            Assert.Equal("SATACTL", controller);
            Assert.Empty(items);
        }

        [Fact]
        public void TemperatureIsShownInFahrenheit()
        {
            // F = C × 9 / 5 + 32: 45 gives 81 + 32 = 113, and -40 gives -72 + 32 = -40.
            Assert.Equal(113, Utilities.CelsiusToFahrenheit(45));
            Assert.Equal(-40, Utilities.CelsiusToFahrenheit(-40));
        }

        [Fact]
        public void HealthComesFromPercentageUsedRemainingLifeOrEraseCounts()
        {
            // For NVMe, health is 100 less the percentage used: 100 − 3 = 97. A percentage used of
            // 120 gives 0, not a negative number.
            Assert.Equal(97, Utilities.CountHealthPercentage("", "3", "", InterfaceType.NVMe, 0));
            Assert.Equal(0, Utilities.CountHealthPercentage("", "120", "", InterfaceType.RAID_NVMe, 0));
            // For SATA, a remaining-life value (88) is taken ahead of the erase count. Without it,
            // 750 erases of 3000 give 100 − 25 = 75, and with neither value the health is 0.
            Assert.Equal(88, Utilities.CountHealthPercentage("88", "", "500", InterfaceType.SATA, 3000));
            Assert.Equal(75, Utilities.CountHealthPercentage("", "", "750", InterfaceType.SATA, 3000));
            Assert.Equal(0, Utilities.CountHealthPercentage("", "", "", InterfaceType.SATA, 3000));
        }

        [Fact]
        public void AppUpdateComparesServerAndLocalVersions()
        {
            // compareVersion is private, so it is found by reflection and called on a new
            // AppUpdate each time.
            MethodInfo compare = typeof(AppUpdate).GetMethod("compareVersion", BindingFlags.NonPublic | BindingFlags.Instance);
            int Compare(string server, string local) => (int)compare.Invoke(new AppUpdate(), new object[] { server, local });

            Assert.Equal(1, Compare("4.1.0", "4.0.9"));
            // A missing trailing part counts as lower, so 4.0 is below 4.0.1 and 4.0.1 is above
            // 4.0.
            Assert.Equal(-1, Compare("4.0", "4.0.1"));
            Assert.Equal(1, Compare("4.0.1", "4.0"));
            Assert.Equal(0, Compare("4.1", "4.1"));
            Assert.Equal(-1, Compare("3.10", "4.0"));
        }

        /// <summary>
        /// Each entry is 12 bytes from offset 2. Current and worst are set to 100, and the flags
        /// are left zero. The raw value's low two bytes go low byte first, so 1234 = 0x04D2 at
        /// index 1 writes 0xD2 at byte 19 and 0x04 at byte 20.
        /// </summary>
        internal static void AddAttribute(byte[] buffer, int index, byte id, int raw)
        {
            int offset = 2 + index * 12;
            buffer[offset] = id;
            buffer[offset + 3] = 100;
            buffer[offset + 4] = 100;
            buffer[offset + 5] = (byte)raw;
            buffer[offset + 6] = (byte)(raw >> 8);
        }
    }
}
