/*
 * Exception tied to the same_uuid_exists_in_enterprise server code, built with a fixed Japanese
 * message and no inner exception.
 */
using Libms2.Attributes;
using System;

namespace Libms2.Exceptions
{
    [MivotoErrorCode(Code = "same_uuid_exists_in_enterprise")]
    public class SameUuidExistsInEnterpriseException : Exception
    {
        public SameUuidExistsInEnterpriseException() : base("本端末は管理者により否認されています。現在、アクセス申請中につき、管理者による決裁待ちです。")
        {

        }
    }
}
