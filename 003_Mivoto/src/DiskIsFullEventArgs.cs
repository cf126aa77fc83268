/*
 * Event arguments carrying one MivotoMount, set by whoever raises the event.
 */
using Mivoto;
using System;

namespace Mivoto
{
    public class DiskIsFullEventArgs : EventArgs
    {
        public MivotoMount Mount { get; set; }
    }
}
