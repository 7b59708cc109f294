// Stand-in for the maker's NVMe command library (not available): no drive is talked to; each
// command answers that no drive responded and fills no buffer.
using System;

namespace NVME
{
    public class NVMECmd
    {
        public bool GetIDtable(IntPtr handle, ref byte[] idTable)
        {
            return false;
        }

        public bool GetSMART(IntPtr handle, ref byte[] smartTable)
        {
            return false;
        }
    }
}
