/*
 * WCF service contract with one operation, StormAction, which takes a Uri.
 */
using System;
using System.Security.Permissions;
using System.ServiceModel;

namespace Mivoto.WCF
{
    [ServiceContract]
    public interface IStormService
    {
        [OperationContract]
        void StormAction(Uri uri);
    }
}
