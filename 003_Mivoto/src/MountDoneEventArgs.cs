/*
 * Event arguments carrying the MivotoMount whose mount attempt has finished.
 */
using Libafp2fuse;
using System;

namespace Mivoto
{
    /// <summary>
    /// Mount 終了時のイベント引数
    /// </summary>
    public class MountDoneEventArgs : EventArgs
    {
        public MivotoMount Mount { get; set; }
    }
}
