// Stand-in for the Running Object Table of Windows' ole32.dll, which Mono lacks (see README.md): the table that running
// programs register themselves in. At its first use it registers itself with libole32.so (ole32.c), whose
// GetRunningObjectTable then hands it out; Mono hands it back as this same managed object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Ole32
{
    public class RunningObjectTable : IRunningObjectTable
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        private readonly Dictionary<int, KeyValuePair<IMoniker, object>> entries = new Dictionary<int, KeyValuePair<IMoniker, object>>();
        private int lastCookie;

        static RunningObjectTable()
        {
            RegisterRunningObjectTable(Instance);
        }

        private RunningObjectTable()
        {
        }

        public static RunningObjectTable Instance { get; } = new RunningObjectTable();

        /// <summary>
        /// grfFlags is ignored here. In Windows, those flags decide, among other things, whether
        /// the table keeps the registered object alive.
        /// </summary>
        public int Register(int grfFlags, object punkObject, IMoniker pmkObjectName)
        {
            lock (entries)
            {
                entries.Add(++lastCookie, new KeyValuePair<IMoniker, object>(pmkObjectName, punkObject));
                return lastCookie;
            }
        }

        public void Revoke(int dwRegister)
        {
            lock (entries)
            {
                entries.Remove(dwRegister);
            }
        }

        /// <summary>
        /// IsRunning, NoteChangeTime and GetTimeOfLastChange throw in this stub. Windows' table
        /// implements them.
        /// </summary>
        public int IsRunning(IMoniker pmkObjectName) => throw new NotImplementedException();

        public int GetObject(IMoniker pmkObjectName, out object ppunkObject)
        {
            lock (entries)
            {
                ppunkObject = entries.Values.FirstOrDefault(entry => entry.Key.IsEqual(pmkObjectName) == 0).Value;
                return ppunkObject == null ? MK_E_UNAVAILABLE : 0;
            }
        }

        public void NoteChangeTime(int dwRegister, ref FILETIME pfiletime) => throw new NotImplementedException();

        public int GetTimeOfLastChange(IMoniker pmkObjectName, out FILETIME pfiletime) => throw new NotImplementedException();

        public void EnumRunning(out IEnumMoniker ppenumMoniker)
        {
            lock (entries)
            {
                ppenumMoniker = new MonikerEnumerator(entries.Values.Select(entry => entry.Key).ToList());
            }
        }

        [DllImport("ole32.dll")]
        private static extern void RegisterRunningObjectTable(IRunningObjectTable table);

        /// <summary>
        /// The monikers that were registered when the enumerator was made
        /// </summary>
        private class MonikerEnumerator : IEnumMoniker
        {
            private readonly List<IMoniker> monikers;
            private int position;

            public MonikerEnumerator(List<IMoniker> monikers)
            {
                this.monikers = monikers;
            }

            public int Next(int celt, IMoniker[] rgelt, IntPtr pceltFetched)
            {
                var fetched = 0;
                for (; fetched < celt && position < monikers.Count; fetched++)
                {
                    rgelt[fetched] = monikers[position++];
                }
                if (pceltFetched != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pceltFetched, fetched);
                }
                return fetched == celt ? 0 : 1;
            }

            /// <summary>
            /// Skip and Clone throw in this stub. Windows' enumerators implement both.
            /// </summary>
            public int Skip(int celt) => throw new NotImplementedException();

            public void Reset()
            {
                position = 0;
            }

            public void Clone(out IEnumMoniker ppenum) => throw new NotImplementedException();
        }
    }
}
