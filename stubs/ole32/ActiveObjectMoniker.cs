// Stand-in for the moniker under which Windows registers a program's running object of a class in the Running Object
// Table (see RunningObjectTable.cs), as Excel registers its Application: named "!{clsid}" after the class.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace Ole32
{
    public class ActiveObjectMoniker : IMoniker
    {
        private readonly Guid classId;

        public ActiveObjectMoniker(Guid classId)
        {
            this.classId = classId;
        }

        public void GetClassID(out Guid pClassID)
        {
            pClassID = classId;
        }

        /// <summary>
        /// This member, and every other one here that throws NotImplementedException, has no
        /// behaviour in this stub. Windows' monikers answer these calls with a result or an error
        /// code.
        /// </summary>
        public int IsDirty() => throw new NotImplementedException();

        public void Load(IStream pStm) => throw new NotImplementedException();

        public void Save(IStream pStm, bool fClearDirty) => throw new NotImplementedException();

        public void GetSizeMax(out long pcbSize) => throw new NotImplementedException();

        public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult) => throw new NotImplementedException();

        public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj) => throw new NotImplementedException();

        public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) => throw new NotImplementedException();

        public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) => throw new NotImplementedException();

        public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) => throw new NotImplementedException();

        public int IsEqual(IMoniker pmkOtherMoniker)
        {
            return pmkOtherMoniker is ActiveObjectMoniker other && other.classId == classId ? 0 : 1;
        }

        public void Hash(out int pdwHash) => throw new NotImplementedException();

        public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) => throw new NotImplementedException();

        public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out FILETIME pFileTime) => throw new NotImplementedException();

        public void Inverse(out IMoniker ppmk) => throw new NotImplementedException();

        public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) => throw new NotImplementedException();

        public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) => throw new NotImplementedException();

        /// <summary>
        /// Like Windows' monikers, needs a bind context, such as CreateBindCtx makes
        /// </summary>
        public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName)
        {
            if (pbc == null)
            {
                throw new ArgumentNullException(nameof(pbc));
            }
            ppszDisplayName = "!" + classId.ToString("B").ToUpperInvariant();
        }

        public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) => throw new NotImplementedException();

        public int IsSystemMoniker(out int pdwMksys) => throw new NotImplementedException();
    }
}
