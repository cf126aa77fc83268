/*
 * Asynchronously fetches the user entry for the current account.
 */
using System.Threading.Tasks;
using Libms2.Model;

namespace Mivoto.Interfaces
{
    public interface IGetUsersMeApi
    {
        Task<UserEntry> GetUsersMeAsync();
    }
}
