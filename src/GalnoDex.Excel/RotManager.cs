/*
 * Lists live COM objects registered in the Windows Running Object Table through ole32. Each
 * moniker's display name or class id is matched against an optional, case-insensitive filter, and
 * the matching objects are returned. An AdapterException is thrown when the table or its
 * enumerator cannot be obtained.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace GalnoDex.Excel
{
    static class RotManager
    {
        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);

        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(uint reserved, out IRunningObjectTable pprot);

        public static List<object> GetRunningInstances(string filter = null)
        {
            IRunningObjectTable runningObjectTable;
            // The HRESULT is discarded, so failure is only detected through a null table.
            GetRunningObjectTable(0, out runningObjectTable);
            if (runningObjectTable == null)
            {
                throw new AdapterException("Unable to get Running Object Table");
            }

            IEnumMoniker enumMoniker = null;
            runningObjectTable.EnumRunning(out enumMoniker);
            if (enumMoniker == null)
            {
                throw new AdapterException("Unable to get enumerator for Running Object Table");
            }

            List<object> list = new List<object>();
            enumMoniker.Reset();

            IMoniker[] monikerArray = new IMoniker[1];
            // Next returns 0 (S_OK) while it can fill the one requested slot, and a nonzero value
            // once the enumeration is exhausted.
            while (enumMoniker.Next(1, monikerArray, IntPtr.Zero) == 0)
            {
                IBindCtx bindCtx;
                // Each moniker gets a fresh bind context for its GetDisplayName call.
                CreateBindCtx(0, out bindCtx);

                string displayName;
                monikerArray[0].GetDisplayName(bindCtx, null, out displayName);

                Guid classId;
                monikerArray[0].GetClassID(out classId);

                // Guid.ToString() yields lowercase hyphenated digits without braces, so a class-id
                // filter must use that form to match; a null or empty filter matches every entry.
                if (String.IsNullOrEmpty(filter) ||
                    (displayName.ToUpper() == filter.ToUpper()) ||
                    (classId.ToString().ToUpper() == filter.ToUpper()))
                {
                    object objReturnVal;
                    runningObjectTable.GetObject(monikerArray[0], out objReturnVal);
                    // Entries whose object cannot be retrieved are skipped, so the list may be
                    // empty.
                    if (objReturnVal != null)
                    {
                        list.Add(objReturnVal);
                    }
                }
            }

            return list;
        }
    }
}
