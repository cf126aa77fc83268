/*
 * A disposable download response: the web stream together with the byte range it covers, from
 * RangeFrom to RangeTo.
 */
using System;
using System.IO;
using System.Net.Http;

namespace Mivoto.Interfaces.Resume2.DL
{
    public interface IDownloadItemResponse : IDisposable
    {
        Stream WebStream { get; }
        long RangeFrom { get; }
        long RangeTo { get; }
    }
}
