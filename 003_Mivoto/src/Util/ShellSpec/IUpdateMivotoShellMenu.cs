/*
 * Supplies two functions as properties: one updates the shell menu from path models, and one
 * derives a features string from permissions and a path masking.
 */
using Libms2.Model;
using LibRegistryShared.Models.Paths;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Security.Cryptography;

namespace Mivoto.Util.ShellSpec
{
    public interface IUpdateMivotoShellMenu
    {
        Action<IEnumerable<PathModel>> UpdateMivotoShellMenu { get; }
        Func<Permissions, PathMasking, string> GetFeaturesOfPathModel { get; }
    }
}
