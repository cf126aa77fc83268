/*
 * Picks a save path that leaves an existing file untouched: an existing path gets a space and the
 * local time as yyyyMMddHHmmss inserted before its extension.
 */
using System;
using System.Globalization;
using System.IO;

namespace Mivoto.Util.Resume {
	static class NameToNotOverwrite {
		internal static string FromFile(string saveToFile) {
			if (File.Exists(saveToFile)) {
				return AttachUniqueTimestamp(saveToFile);
			}
			return saveToFile;
		}

		internal static string AttachUniqueTimestamp(string name) {
			return Path.Combine(Path.GetDirectoryName(name), Path.GetFileNameWithoutExtension(name) + " " + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + Path.GetExtension(name));
		}
	}
}
