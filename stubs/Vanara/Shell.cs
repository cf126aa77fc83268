// Stand-in for Vanara.PInvoke.Shell32, Ole32, PropSys and OleAut32 (see Core.cs): the Explorer calls
// around the Cloud Files API. There is no shell here: change notices reach nobody, no shell item can
// be made (so callers skip Explorer's progress properties), and a file operation deletes through the
// emulated cloud filter.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Vanara.PInvoke
{
    public static class Shell32
    {
        [Flags] public enum SHCNE : uint { SHCNE_CREATE = 0x2, SHCNE_DELETE = 0x4, SHCNE_UPDATEDIR = 0x1000, SHCNE_UPDATEITEM = 0x2000 }
        [Flags] public enum SHCNF : uint { SHCNF_PATHA = 0x1, SHCNF_PATHW = 0x5, SHCNF_PATH = SHCNF_PATHW, SHCNF_FLUSH = 0x1000, SHCNF_FLUSHNOWAIT = 0x3000 }
        public enum SYNC_TRANSFER_STATUS : uint { STS_NONE = 0, STS_TRANSFERRING = 0x4 }
        public enum ShellFileOperation : uint { FO_DELETE = 3 }
        [Flags] public enum FILEOP_FLAGS : ushort { FOF_NOCONFIRMATION = 0x10, FOF_ALLOWUNDO = 0x40, FOF_NOERRORUI = 0x400 }

        public struct SHFILEOPSTRUCT
        {
            public ShellFileOperation wFunc;
            /// <summary>Paths, each ended by NUL, the list by a second NUL.</summary>
            public string pFrom;
            public FILEOP_FLAGS fFlags;
        }

        [Guid("7e9fb0d3-919f-4307-ab2e-9b1860310c93")]
        public interface IShellItem2
        {
            PropSys.IPropertyStore GetPropertyStore(PropSys.GETPROPERTYSTOREFLAGS flags, in Guid riid);
        }

        public static void SHChangeNotify(SHCNE wEventId, SHCNF uFlags, string dwItem1, string dwItem2 = null) { }

        /// <summary>Fails: there is no shell namespace here.</summary>
        public static HRESULT SHCreateItemFromParsingName(string pszPath, IBindCtx pbc, in Guid riid, ref object ppv) =>
            new HRESULT(unchecked((int)0x80004001)); // E_NOTIMPL

        /// <summary>FO_DELETE: each path is deleted through the cloud filter (there is no recycle bin); 0 when all are gone.</summary>
        public static int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp)
        {
            if (lpFileOp.wFunc != ShellFileOperation.FO_DELETE)
                return 0x78; // ERROR_CALL_NOT_IMPLEMENTED
            try
            {
                foreach (var path in lpFileOp.pFrom.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries))
                    CloudFilter.Delete(path);
                return 0;
            }
            catch (Exception e)
            {
                return e.HResult;
            }
        }
    }

    public static class PropSys
    {
        [Flags] public enum GETPROPERTYSTOREFLAGS { GPS_READWRITE = 0x2, GPS_VOLATILEPROPERTIESONLY = 0x800 }

        [Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99")]
        public interface IPropertyStore
        {
            void SetValue(in Ole32.PROPERTYKEY key, Ole32.PROPVARIANT propvar);
            void Commit();
        }
    }

    public static class Ole32
    {
        public enum VARTYPE : ushort { VT_UI8 = 21 }

        public struct PROPERTYKEY
        {
            public Guid fmtid;
            public uint pid;
            public PROPERTYKEY(Guid key, uint id) { fmtid = key; pid = id; }

            public static class System
            {
                public static PROPERTYKEY SyncTransferStatus => new PROPERTYKEY(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 103);
            }
        }

        public class PROPVARIANT
        {
            public PROPVARIANT(object value, VarEnum type) { Value = value; VarType = type; }
            public object Value { get; }
            public VarEnum VarType { get; }
        }
    }

    public static class OleAut32
    {
        public sealed class SafeSAFEARRAY : IDisposable
        {
            private readonly object[] _items;
            internal SafeSAFEARRAY(uint count) { _items = new object[count]; }
            public void SetValue(object value, int index) => _items[index] = value;
            public void Dispose() { }
        }

        public static SafeSAFEARRAY SafeArrayCreateVector(Ole32.VARTYPE vt, int lowerBound, uint cElements) => new SafeSAFEARRAY(cElements);
    }
}
