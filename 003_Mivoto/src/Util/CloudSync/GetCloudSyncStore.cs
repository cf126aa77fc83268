/*
 * Delegate returning the LiteDB database that serves as the cloud-sync store.
 */
using LiteDB;

namespace Mivoto.Util.CloudSync
{
    public delegate ILiteDatabase GetCloudSyncStore();
}
