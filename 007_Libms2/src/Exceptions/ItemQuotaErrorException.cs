using Libms2.Attributes;
using System;

namespace Libms2.Exceptions
{
    /// <summary>
    /// It carries no MivotoErrorCode, unlike its sibling exceptions.
    /// </summary>
    public class ItemQuotaErrorException : Exception
    {

    }
}
