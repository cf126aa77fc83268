/*
 * Three parameterless exception types, none with a message, so callers can tell them apart only by
 * type.
 */
using System;

namespace Mivoto
{
    public class DokanNotFoundException : ApplicationException
    {
        public DokanNotFoundException()
        {
        }
    }

    public class DokanDriverNotFoundException : ApplicationException
    {
        public DokanDriverNotFoundException()
        {
        }
    }
    public class DokanIncompatException : ApplicationException
    {
        public DokanIncompatException()
        {
        }
    }
}
