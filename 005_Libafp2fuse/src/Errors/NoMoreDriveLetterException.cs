/*
 * ApplicationException whose fixed Japanese message says no more connections can be made.
 */
using System;

namespace Libafp2fuse.Errors
{
    public class NoMoreDriveLetterException : ApplicationException
    {
        public NoMoreDriveLetterException() :base("これ以上接続できません。")
        {
        }
    }
}
