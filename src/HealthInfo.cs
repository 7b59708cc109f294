using System.Collections.Generic;

namespace SSDScopeApp
{
    /// <summary>
    /// One drive's health record as the cloud API stores it and returns it to a query. The
    /// property names are the JSON keys.
    /// </summary>
    public class HealthInfo
    {
        public string sn { get; set; }
        public string model { get; set; }
        public string controller { get; set; }
        public string fw { get; set; }
        public float health { get; set; }
        public int averageEraseCount { get; set; }
        public int badSpareCount { get; set; }
        public int powerCycle { get; set; }
        public int validSpareBlock { get; set; }
    }

    /// <summary>
    /// Body of the register request: the health record with the drive's SMART table and the PC's
    /// system information.
    /// </summary>
    public class RegRequest_API : HealthInfo
    {
        public RegRequest_API(string sn, string model, string controller, string fw, float health, int averageEraseCount,
            int badSpareCount, int powerCycle, int validSpareBlock, List<SMARTDBItem> smart, Dictionary<string, string> sysInfo)
        {
            this.sn = sn;
            this.model = model;
            this.controller = controller;
            this.fw = fw;
            this.health = health;
            this.averageEraseCount = averageEraseCount;
            this.badSpareCount = badSpareCount;
            this.powerCycle = powerCycle;
            this.validSpareBlock = validSpareBlock;
            this.smart = smart;
            this.sysInfo = sysInfo;
        }

        public List<SMARTDBItem> smart { get; set; }
        public Dictionary<string, string> sysInfo { get; set; }
    }

    /// <summary>
    /// Body of the query request: the serial number whose records are wanted.
    /// </summary>
    public class QueryReq
    {
        public QueryReq(string sn)
        {
            this.sn = sn;
        }

        public string sn { get; set; }
    }
}
