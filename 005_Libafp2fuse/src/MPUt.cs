/*
 * Immutable path value that stores its segments in one string joined by NUL characters, with the
 * first segment naming a volume. Slashes of either kind are accepted, outer separators are
 * dropped, and every property re-splits that normalized string.
 */
namespace Libafp2fuse
{
	using System;
	using System.Linq;
	using Generic = System.Collections.Generic;

	/// <summary>
	/// MixedPath utils.
	/// </summary>
	public class MPUt:IComparable<MPUt>
	{
		private string fp;
		/// <summary>
		/// ctor.
		/// </summary>
		public MPUt(string fp)
		{
			// Backslashes are unified and then turned into NUL, so "/Vol/dir/f.txt" holds Vol,
			// dir, f.txt; empty inner segments, as in "a//b", remain.
			fp = (fp ?? "").Replace('/', '\\').Replace('\\', '\0').Trim('\0');
			this.fp = fp;
		}

		public MPUt Combine(string relfp)
		{
			if (relfp == null || relfp.Length == 0)
			{
				return this;
			}
			relfp = relfp.Replace('/', '\\').Replace('\\', '\0').Trim('\0');
			if (fp.Length != 0)
			{
				relfp = (fp + "\0" + relfp).Trim('\0');
			}
			return new MPUt(relfp);
		}

		public string VolName
		{
			get
			{
				return fp.Split('\0')[0];
			}
		}

		public string MacLocalPath
		{
			get
			{
				var a = fp.Split('\0');
				if (a.Length > 0)
				{
					// Split never returns an empty array, so for Root or a bare volume this joins
					// zero elements and yields an empty string.
					return string.Join("\0", a, 1, a.Length - 1);
				}
				else
				{
					return "";
				}
			}
		}

		public MPUt Parent
		{
			get
			{
				var a = fp.Split('\0');
				return new MPUt(string.Join("\0", a, 0, Math.Max(0, a.Length - 1)));
			}
		}

		public string[] DirElems
		{
			get
			{
				return fp.Split('\0');
			}
		}

		public string Disp
		{
			get
			{
				return (VolName + ":" + MacLocalPath).Replace('\0', ':');
			}
		}

		public bool IsRoot
		{
			get
			{
				return fp.Length == 0;
			}
		}

		public bool IsVol
		{
			get
			{
				return fp.Split('\0').Length == 1;
			}
		}

		public string DirName
		{
			get
			{
				var a = fp.Split('\0');
				if (a.Length > 1)
				{
					// Drops the volume and the last segment: Vol, dir, f.txt gives dir.
					return string.Join("\0", a, 1, a.Length - 2);
				}
				else
				{
					return "";
				}
			}
		}

		public string FileName
		{
			get
			{
				var a = fp.Split('\0');
				if (a.Length >= 2)
				{
					return a[a.Length - 1];
				}
				else
				{
					return "";
				}
			}
		}

		public static MPUt Root
		{
			get
			{
				return new MPUt("");
			}
		}

		public int CompareTo(MPUt other)
		{
			return CompareCore(this, other);
		}

		public override int GetHashCode()
		{
			if (fp != null)
			{
				return fp.GetHashCode();
			}
			else
			{
				return 0;
			}
		}

		public override bool Equals(object obj)
		{
			return CompareCore(this, obj as MPUt) == 0;
		}

		public static int CompareCore(MPUt x, MPUt y)
		{
			var xok = x != null;
			var yok = y != null;
			// A null sorts before any instance, and two nulls compare equal.
			if (!xok || xok != yok)
			{
				return xok.CompareTo(yok);
			}
			return x.fp.CompareTo(y.fp);
		}

		public override string ToString()
		{
			if (fp == null)
			{
				return null;
			}
			return string.Join("/", fp.Split('\0'));
		}

		public bool IsChildOf(MPUt child)
		{
			// True when the argument lies below this path; the NUL in the prefix test keeps Vol
			// from matching Volume, and Root contains every non-root path.
			return child != null && (fp.Length == 0 ? child.fp.Length != 0 : child.fp.StartsWith(fp + "\0"));
		}

		public MPUt[] GetEveryPath()
		{
			var a = fp.Split('\0');
			var l = new MPUt[1 + a.Length];
			l[0] = MPUt.Root;
			for (var i = 0; i < a.Length; i++)
			{
				// Builds Root followed by each ancestor down to this path: Vol, dir gives Root,
				// Vol, Vol/dir, and Root itself gives Root twice.
				l[1 + i] = new MPUt(string.Join("\0", a, 0, 1 + i));
			}
			return l;
		}
	}
}
