/*
 * Exception tagged with the device_exists_but_digest_wrong server code, built with a fixed
 * Japanese message.
 */
using Libms2.Attributes;
using System;

namespace Libms2.Exceptions
{
   [MivotoErrorCode(Code = "device_exists_but_digest_wrong")]
   public class DeviceExistsButDigestWrongException : Exception
   {
      public DeviceExistsButDigestWrongException() : base("管理者により、本端末は否認されました")
      {
      }
   }
}
