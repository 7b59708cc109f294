/*
 * Holds one disk's readings as a plain set of text properties: time, model, serial, firmware,
 * physical disk, drive letter, capacity, used capacity, health, temperature and SMART data.
 */
namespace SSDScopeApp
{
    /// <summary>
    /// Every value is a string, so capacity, temperature and health carry no unit or number check
    /// here.
    /// </summary>
    class Database_Disk_Info
    {
        public string Date // 日期時間
        {
            get;
            set;

        }

        public string PN //硬碟的型號
        {
            get;
            set;
        }

        public string SN //硬碟的序號
        {
            get;
            set;
        }

        public string FW //硬碟的韌體
        {
            get;
            set;
        }

        public string PhysicalDisk //實體磁碟
        {
            get;
            set;
        }

        public string Letter //該硬碟的邏輯名稱
        {
            get;
            set;
        }

        public string Capacity //磁碟容量
        {
            get;
            set;
        }

        public string UseCapacity //磁碟使用容量
        {
            get;
            set;
        }

        public string Health //健康度
        {
            get;
            set;

        }

        public string Temperature //磁碟溫度
        {
            get;
            set;

        }

        public string SMART
        {
            get;
            set;

        }
    }
}
