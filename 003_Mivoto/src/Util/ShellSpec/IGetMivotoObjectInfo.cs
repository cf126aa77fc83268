/*
 * Exposes a function that maps a path string to its MivotoObjectInfo.
 */
using System;
using LibRegistryShared.Models.Paths;

namespace Mivoto.Util.ShellSpec
{
	public interface IGetMivotoObjectInfo
	{
		Func<string, MivotoObjectInfo> GetMivotoObjectInfo { get; }
	}
}
