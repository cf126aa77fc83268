using System;
using System.IO;

namespace Libafp2fuse
{
    /// <summary>
    /// Thrown for lock errors reported by the server; an IOException, unlike the
    /// ApplicationException types below.
    /// </summary>
    public class LockErrException : IOException
    {
    }

    public class DenyConflictException : IOException
    {
    }

    public class FileBusyException : IOException
    {
    }

    public class DirNotEmptyException : IOException
    {
    }

    public class ObjectExistsException : IOException
    {
    }

    // Can happen when connecting to a Volume
    public class NoMoreSessionsException : ApplicationException
    {
    }

    // Attempt to write to a full volume
    public class DiskFullException : ApplicationException
    {
    }

    // Attempt to write to a read-only volume
    public class NotWritableException : ApplicationException
    {
    }

    // Indicates an error in the parameters passed to an AFP command
    public class ParamErrException : ApplicationException
    {
    }
}
