/*
 * ApplicationException whose Japanese message embeds the given name and says that reconnecting is
 * abandoned.
 */
using System;

namespace Mivoto.Exceptions
{
    public class OtherReconnRunningException : ApplicationException
    {
        public OtherReconnRunningException(string name)
            : base("他の接続機構(" + name + ")が動いています。再接続を中止します。")
        {
        }
    }
}
