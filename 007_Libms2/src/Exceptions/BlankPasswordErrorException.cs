using Libms2.Attributes;
using System;

namespace Libms2.Exceptions
{
   /// <summary>
   /// MivotoErrorCode ties this exception to the server error code.
   /// </summary>
   [MivotoErrorCode(Code = "blank_password_error")]
   public class BlankPasswordErrorException : Exception
   {
   }
}
