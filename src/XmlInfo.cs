namespace SSDScopeApp
{
    /// <summary>
    /// The decrypted model XML and the supported-model lists read from it (updateXmlGlobal).
    /// xmlContent is a field because ReadXmlData fills it by ref.
    /// </summary>
    public class XmlInfo
    {
        public string xmlContent = string.Empty;
        public string[] standardProductList = new string[0];
        public string[] customizedProductList = new string[0];
    }
}
