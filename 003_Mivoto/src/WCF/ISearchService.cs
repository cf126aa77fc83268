/*
 * WCF service contract exposing a single operation that runs a search.
 */
using System.Security.Permissions;
using System.ServiceModel;


namespace Mivoto.WCF
{
    [ServiceContract]
    public interface ISearchService
    {
        [OperationContract]
        void SearchExecute();
    }
}
