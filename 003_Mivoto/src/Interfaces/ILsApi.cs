/*
 * Lists a folder's items, either one page from an offset that defaults to zero or all of them.
 */
using System.Collections.Generic;
using Libms2.Model;
using System.Threading.Tasks;

namespace Mivoto.Interfaces
{
	public interface ILsApi
	{
		Task<LsResponse> LsAsync(string id, long offset = 0);

		Task<IEnumerable<LsItem>> LsAllAsync(string id);
	}
}
