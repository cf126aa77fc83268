/*
 * Models a device entry and an auth URL response; requested_at is a DateTime while permitted_at
 * stays a raw string.
 */
using System;

namespace Libms2.Model
{
    public class UsersDevicesResponse
    {
        public string user_id;
        public string digest;
        public string description;
        public System.DateTime requested_at;
        public string permitted_at;
        public string remote_address;
        public string os;
        public string version;
        public string uuid;
    }

    public class UsersDevicesAuthUrlResponse
    {
        public string url;
    }
}
