/*
 * Exception tied to the this_device_does_not_be_permitted_by_admin server code, built with a fixed
 * Japanese message and no inner exception.
 */
using Libms2.Attributes;
using System;

namespace Libms2.Exceptions
{
    [MivotoErrorCode(Code = "this_device_does_not_be_permitted_by_admin")]
    public class ThisDeviceDoesNotBePermittedByAdminException : Exception
    {
        public ThisDeviceDoesNotBePermittedByAdminException() : base("アクセス申請中です。管理者による決裁完了までお待ちください。")
        {
        }
    }
}
