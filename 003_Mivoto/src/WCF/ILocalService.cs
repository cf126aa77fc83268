using System.ServiceModel;
using LibShellActionShared;

namespace Mivoto.WCF
{
    /// <summary>
    /// The three local services as one endpoint (Mono's TCP transport gives each endpoint a port
    /// of its own); a caller uses the contract it needs.
    /// </summary>
    [ServiceContract]
    public interface ILocalService : ISearchService, IStormService, IShellActionService
    {
    }
}
