/*
 * Enumerates storage interface kinds as explicit numeric codes, with None as zero.
 */
namespace SSDScopeApp
{
    public enum InterfaceType
    {
        None = 0x0,
        SATA = 0x1,
        SCSI = 0x2,
        NVMe = 0x3,
        SCSINVMe = 0x4,
        RAID_SATA = 0x5,
        RAID_NVMe = 0x6,
        IRST_SATA = 0x7,
        IRST_NVMe = 0x8
    };
}
