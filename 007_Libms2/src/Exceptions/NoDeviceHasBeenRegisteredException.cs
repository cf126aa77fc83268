/*
 * Exception tied to the no_device_has_been_registered server code, built with a fixed Japanese
 * message and no inner exception.
 */
using Libms2.Attributes;
using System;

namespace Libms2.Exceptions
{
    [MivotoErrorCode(Code = "no_device_has_been_registered")]
    public class NoDeviceHasBeenRegisteredException : Exception
    {
        public NoDeviceHasBeenRegisteredException() : base("端末制限が有効なアカウントで、アクセス申請前の端末を使用しようとしました")
        {

        }
    }
}
