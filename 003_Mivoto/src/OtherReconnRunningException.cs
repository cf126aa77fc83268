/*
 * Exception whose message puts the given name into a fixed Japanese notice.
 */
using System;

namespace Mivoto
{
    public class OtherReconnRunningException : ApplicationException
    {
        public OtherReconnRunningException(string name)
            : base($"他の接続機構({name})が動いています。再接続を中止します。")
        {
        }
    }
}
