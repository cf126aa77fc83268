using Mivoto.Util.Resume2.Adapters;
using Mivoto.Util.Resume2.Adapters.Raw.Network;
using Mivoto.Util.Resume2.Adapters.Raw.UI;
using Mivoto.Util.Resume2.Skeleton;
using LibMisc;
using Libms2.MivotoAPI;
using Libms2.Model;


namespace Mivoto.Util.Resume2
{
    public enum RootState
    {
        /// <summary>
        /// Waiting is the default value, 0.
        /// </summary>
        Waiting,
        Success,
        Failed,
    }
}
