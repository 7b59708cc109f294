/*
 * Holds one partition's mount point, size, file system and physical drive as text, plus a
 * selection flag.
 */
using System.Runtime.CompilerServices;

namespace SSDScopeApp
{
    public class PartitionInfo
    {
        public string MountPoint { get; set; }
        public string PartitionSize { get; set; }
        public string PartitionFileSystem { get; set; }
        public string PhysicalDrive { get; set; }
        public bool IsSelected { get; set; }
    }
}
