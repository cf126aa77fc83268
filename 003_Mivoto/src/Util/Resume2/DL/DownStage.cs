using Libms2.MivotoAPI;
using Libms2.Models;
using LibSync;
using System.Net.Http;


namespace Mivoto.Util.Resume2.DL
{
    public enum DownStage
    {
        /// <summary>
        /// Waiting is the default value, 0.
        /// </summary>
        Waiting,
        InTransfer,
        VerifyHash,
    }
}
