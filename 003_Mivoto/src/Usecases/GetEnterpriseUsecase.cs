/*
 * Delegate that asynchronously fetches the Enterprise model.
 */
using Libms2.Model;
using System.Threading.Tasks;

namespace Mivoto.Usecases
{
    public delegate Task<Enterprise> GetEnterpriseUsecase();
}
