/*
 * Enumerates interface kinds, valued consecutively from zero.
 */
namespace SSDScopeApp
{
    public enum InterfaceType
    {
        /// <summary>
        /// Default value of any unassigned InterfaceType.
        /// </summary>
        None = 0,
        SATA,
        SCSI,
        NVMe,
        SCSINVMe,
        RAID_SATA,
        RAID_NVMe,
        IRST_SATA,
        IRST_NVMe,
    }
}
