using System.Collections.Generic;
using System.Diagnostics;

namespace EverDoc.Helpers
{
    public static class DocumentHelper
    {
        /// <summary>
        /// The processes that hold the document's file open; empty when none does.
        /// </summary>
        public static List<Process> WhoIsLocking(string fullFilePath)
        {
            return FileLockerFinder.FindLockers(fullFilePath, null);
        }
    }
}
