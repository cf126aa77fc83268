using System;
using Vanara.PInvoke;

namespace LibSync.Helpers
{
    /// <summary>
    /// A file opened with CreateFile, or a folder opened through the cloud filter with an oplock.
    /// Either way it gives the Win32 handle that the API calls take, and closes it on Dispose.
    /// </summary>
    public sealed class FileOrDir : IDisposable
    {
        private readonly Kernel32.SafeHFILE _file;
        private readonly CldApi.SafeHCFFILE _protectedHandle;

        public FileOrDir(Kernel32.SafeHFILE file)
        {
            _file = file;
        }

        public FileOrDir(CldApi.SafeHCFFILE protectedHandle)
        {
            _protectedHandle = protectedHandle;
        }

        public bool IsInvalid => _file?.IsInvalid ?? _protectedHandle.IsInvalid;

        public static implicit operator HFILE(FileOrDir fileOrDir) =>
            fileOrDir._file != null ? fileOrDir._file : CldApi.CfGetWin32HandleFromProtectedHandle(fileOrDir._protectedHandle);

        public void Dispose()
        {
            _file?.Dispose();
            _protectedHandle?.Dispose();
        }
    }
}
