/*
 * Two plain holders of SMART data as strings: SMARTItem is one decoded row with value, current,
 * worst and threshold, and SMARTDBItem keeps only id, feature and content.
 */
namespace SSDScopeApp
{
    public class SMARTItem
    {
        public string id = string.Empty;
        public string feature = string.Empty;
        public string content = string.Empty;
        public string current = string.Empty;
        public string worst = string.Empty;
        public string threshold = string.Empty;
    }

    public class SMARTDBItem
    {
        public string id = string.Empty;
        public string feature = string.Empty;
        public string content = string.Empty;
    }
}
