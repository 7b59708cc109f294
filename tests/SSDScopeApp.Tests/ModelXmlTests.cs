/*
 * Checks the ParseXml.ParseDefinedSetting reader on the model XML: product lists, version numbers,
 * and the SMART table and erase type for a controller and firmware. It also checks that both this
 * reader and XmlParsingClass read a customized list that ends the document. Last, it checks that a
 * firmware lookup with no matching entry and no Default entry ends and returns false.
 */
using System.Threading.Tasks;
using Xunit;

namespace SSDScopeApp.Tests
{
    public class ModelXmlTests
    {
        [Fact]
        public void DefinedSettingReadsProductsVersionsAndControllerTable()
        {
            var parser = new ParseXml.ParseDefinedSetting();

            string[] std = null;
            parser.GetStdProductList(ref std, ModelXml.Text);
            Assert.Equal(new[] { "SSD230S", "MTE220S" }, std);

            string toolVer = "", xmlVer = "", cloneVer = "";
            parser.GetToolXmlVer(ref toolVer, ref xmlVer, ref cloneVer, ModelXml.Text);
            // Tool and XML versions keep their leading "v", while the clone version comes back as
            // "1.3" without it.
            Assert.Equal(("v4.1.0", "v2.5", "1.3"), (toolVer, xmlVer, cloneVer));

            string[] smart = null;
            string erase = "";
            // S0T1 is not a listed firmware for SM2258, so the table and the erase type come from
            // its Default entry.
            Assert.True(parser.GetFunctionalData("SM2258", "S0T1", ref smart, ref erase, ModelXml.Text));
            Assert.Equal(new[] { "0x09,Power-On Hours", "0xA9,Remaining Life", "0xC2,Temperature", "0xA7,Average Erase Count" }, smart);
            Assert.Equal("SE", erase);
        }

        [Fact]
        public void CustomizedListEndingTheDocumentIsKeptAndAnUnlistedFirmwareWithoutDefaultIsNotFound()
        {
            const string customizedLast = "<SSD><Support-PN><Customized><string>CUS100</string></Customized></Support-PN></SSD>";
            string[] customized = null;
            new ParseXml.ParseDefinedSetting().GetCusProductList(ref customized, customizedLast);
            Assert.Equal(new[] { "CUS100" }, customized);
            XmlParsingClass.GetCusProductList(ref customized, customizedLast);
            Assert.Equal(new[] { "CUS100" }, customized);

            // Renaming every Default entry to S0T1 leaves NVMECTL with no entry for S0T2 and
            // nothing to fall back to.
            string noDefault = ModelXml.Text.Replace("\"Default\"", "\"S0T1\"");
            string[] smart = null;
            string erase = "";
            // Each lookup runs on its own task so that one that never returns fails the test after
            // 10 seconds instead of hanging the run.
            foreach (Task<bool> lookup in new[]
            {
                Task.Run(() => new ParseXml.ParseDefinedSetting().GetFunctionalData("NVMECTL", "S0T2", ref smart, ref erase, noDefault)),
                Task.Run(() => XmlParsingClass.GetFunctionalData("NVMECTL", "S0T2", noDefault, ref smart))
            })
            {
                Assert.True(lookup.Wait(10000), "the firmware lookup never ended");
                Assert.False(lookup.Result);
            }
        }
    }
}
