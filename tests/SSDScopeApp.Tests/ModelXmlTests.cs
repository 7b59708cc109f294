using Xunit;

namespace SSDScopeApp.Tests
{
    public class ModelXmlTests
    {
        // Plain model XML in the shape the readers expect (the shipped file is encrypted).
        internal const string PlainXml =
            "<SSD><Version><xmlVer>v2.5</xmlVer><ToolVer>v4.1.0</ToolVer><CloneVer>v1.3</CloneVer></Version>" +
            "<Support-PN><Standard><string>SSD230S</string><string>MTE220S</string></Standard>" +
            "<Customized><string>CUS100</string></Customized></Support-PN>" +
            "<FlashType><SLC><string>SLC100</string></SLC><TLC><string>SSD230S</string></TLC></FlashType>" +
            "<FWSetting><UID>S0</UID><UID>T1</UID></FWSetting>" +
            "<Each-CTL>" +
            "<CTL name=\"SM2258\"><FW ver=\"Default\"><SmartTable><attribute>0x09,Power-On Hours</attribute><attribute>0xA9,Remaining Life</attribute></SmartTable><Erase><Type>SE</Type></Erase></FW></CTL>" +
            "<CTL name=\"NVMECTL\"><FW ver=\"Default\"><SmartTable><attribute>0x01,Critical Warning</attribute></SmartTable><Erase><Type>Format</Type></Erase></FW></CTL>" +
            "</Each-CTL></SSD>";

        [Fact]
        public void DefinedSettingReadsProductsVersionsAndControllerTable()
        {
            var parser = new ParseXml.ParseDefinedSetting();

            string[] std = null;
            parser.GetStdProductList(ref std, PlainXml);
            Assert.Equal(new[] { "SSD230S", "MTE220S" }, std);

            string toolVer = "", xmlVer = "", cloneVer = "";
            parser.GetToolXmlVer(ref toolVer, ref xmlVer, ref cloneVer, PlainXml);
            Assert.Equal(("v4.1.0", "v2.5", "1.3"), (toolVer, xmlVer, cloneVer));

            string[] smart = null;
            string erase = "";
            Assert.True(parser.GetFunctionalData("NVMECTL", "S0T1", ref smart, ref erase, PlainXml));
            Assert.Equal(new[] { "0x01,Critical Warning" }, smart);
            Assert.Equal("Format", erase);
        }
    }
}
