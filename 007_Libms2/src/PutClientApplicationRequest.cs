/*
 * Fluent request that holds a client Version, a user id and an enterprise name as public fields.
 * Each With method assigns one field and returns the same instance, so the calls can be chained in
 * any order.
 */
using System;

namespace Libms2 {
    public class PutClientApplicationRequest {
        public Version Win;
        public string UserId;
        public string EnterpriseName;

        public PutClientApplicationRequest WithWin(Version Win)
        {
            this.Win = Win;
            return this;
        }

        public PutClientApplicationRequest WithUserId(string UserId)
        {
            this.UserId = UserId;
            return this;
        }

        public PutClientApplicationRequest WithEnterpriseName(string EnterpriseName)
        {
            this.EnterpriseName = EnterpriseName;
            return this;
        }
    }
}
