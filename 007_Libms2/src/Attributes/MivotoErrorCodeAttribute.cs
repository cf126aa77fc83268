/*
 * Attribute whose Code string links an exception type to a server error code.
 */
using System;
using Libms2.Models;

namespace Libms2.Attributes
{
    public class MivotoErrorCodeAttribute : Attribute
    {
      public string Code { get; set; }
    }
}
