/*
 * Holds the plain model XML that the parsing tests read. It carries the tool, XML and clone
 * versions, the standard and customized product lists, flash types and firmware UID settings. It
 * also gives per-controller SMART tables and erase types for SM2258 and NVMECTL, each stored under
 * a Default firmware entry.
 */
namespace SSDScopeApp.Tests
{
    /// <summary>
    /// Plain model XML in the shape the readers expect (the shipped file is encrypted, and the
    /// tests never go through its decryption).
    /// </summary>
    internal static class ModelXml
    {
        /// <summary>
        /// Seventeen "id,name" rows in the order of the NVMe health log fields. The decoding test
        /// depends on this order for its item indices and on the row count for its 17 items.
        /// </summary>
        private const string NVMeTable =
            "<attribute>0x01,Critical Warning</attribute><attribute>0x02,Composite Temperature</attribute>" +
            "<attribute>0x03,Available Spare</attribute><attribute>0x04,Available Spare Threshold</attribute>" +
            "<attribute>0x05,Percentage Used</attribute><attribute>0x06,Data Units Read</attribute>" +
            "<attribute>0x07,Data Units Written</attribute><attribute>0x08,Host Read Commands</attribute>" +
            "<attribute>0x09,Host Write Commands</attribute><attribute>0x0A,Controller Busy Time</attribute>" +
            "<attribute>0x0B,Power Cycles</attribute><attribute>0x0C,Power On Hours</attribute>" +
            "<attribute>0x0D,Unsafe Shutdowns</attribute><attribute>0x0E,Media and Data Integrity Errors</attribute>" +
            "<attribute>0x0F,Number of Error Information Log Entries</attribute><attribute>0x10,Warning Composite Temperature Time</attribute>" +
            "<attribute>0x11,Critical Composite Temperature Time</attribute>";

        /// <summary>
        /// Both controllers keep their table under FW ver "Default", which ModelXmlTests rewrites
        /// to test a lookup with no default. The SM2258 rows set the order of the decoded ATA
        /// values.
        /// </summary>
        public const string Text =
            "<SSD><Version><xmlVer>v2.5</xmlVer><ToolVer>v4.1.0</ToolVer><CloneVer>v1.3</CloneVer></Version>" +
            "<Support-PN><Standard><string>SSD230S</string><string>MTE220S</string></Standard>" +
            "<Customized><string>CUS100</string></Customized></Support-PN>" +
            "<FlashType><SLC><string>SLC100</string></SLC><TLC><string>SSD230S</string></TLC></FlashType>" +
            "<FWSetting><UID>S0</UID><UID>T1</UID></FWSetting>" +
            "<Each-CTL>" +
            "<CTL name=\"SM2258\"><FW ver=\"Default\"><SmartTable><attribute>0x09,Power-On Hours</attribute>" +
            "<attribute>0xA9,Remaining Life</attribute><attribute>0xC2,Temperature</attribute><attribute>0xA7,Average Erase Count</attribute></SmartTable><Erase><Type>SE</Type></Erase></FW></CTL>" +
            "<CTL name=\"NVMECTL\"><FW ver=\"Default\"><SmartTable>" + NVMeTable + "</SmartTable><Erase><Type>Format</Type></Erase></FW></CTL>" +
            "</Each-CTL></SSD>";
    }
}
