using System.Collections.Generic;

namespace SSDScopeApp
{
    /// <summary>
    /// One detected drive as the scan fills it in; text fields are shown as they are.
    /// firmwareVerNamePair holds "version#fileName" of the newer firmware, if any.
    /// </summary>
    public class TSDevice
    {
        public string modelName = string.Empty;
        public string sn = string.Empty;
        public string fwVersion = string.Empty;
        public string controller = string.Empty;
        public string phyDrive = string.Empty;
        public string displayName = string.Empty;
        /// <summary>
        /// Stays None until the scan detects the interface.
        /// </summary>
        public InterfaceType deviceInterface = InterfaceType.None;
        public string supportInterface = string.Empty;
        public string currentInterface = string.Empty;
        public string nvme_raidMode = string.Empty;
        public string firmwareVerNamePair = string.Empty;
        public float healthPercentage;
        public double capacity_percentage;
        public string str_freeSpace = string.Empty;
        public string str_usedSpace = string.Empty;
        public string str_totalSpace = string.Empty;
        public string temperature_C = string.Empty;
        public string temperature_F = string.Empty;
        public ulong maxLBA;
        public bool isEnclosure;
        public bool isSupportOP;
        /// <summary>
        /// Both buffers stay null until a scan fills them. Unlike these, the text fields start
        /// empty, never null.
        /// </summary>
        public byte[] id_buff;
        public byte[] smart_buff;
        public List<SMARTItem> glo_SMARTItem_list = new List<SMARTItem>();
        public int averageEraseCnt;
        public int currentBadSpareCnt;
        public int validSpareBlock;
        public int powerCycle;
        public int badSpareIncrease;
    }
}
