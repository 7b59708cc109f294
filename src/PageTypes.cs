/*
 * Declares shared types: benchmark step actions with a read/write result pair, and the page
 * identifiers.
 */
using System.Windows;

namespace SSDScopeApp {
    public enum PTACTION
    {
        SEQUENCEBEGIN,
        SEQUENCERESULT,
        RANDOMBEGIN,
        RANDOMRESULT,
        RANDOM32QDBEGIN,
        RANDOM32QDRESULT,
        USERCANCEL,
    }

    public struct PTResult
    {
        public double read;
        public double write;
        public PTACTION action;
    }

    /// <summary>
    /// Values run 0 to 6; SelectStartPage casts only Status, Tools and Clone.
    /// </summary>
    public enum PageType { None, Status, Tools, Clone, Update, Market, HWPurge }
}
