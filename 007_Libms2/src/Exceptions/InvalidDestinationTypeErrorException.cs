using Libms2.Attributes;
using System;

namespace Libms2.Exceptions
{
   /// <summary>
   /// MivotoErrorCode ties this exception to the server error code.
   /// </summary>
   [MivotoErrorCode(Code = "invalid_destination_type_error")]
   public class InvalidDestinationTypeErrorException : Exception
   {
   }
}
