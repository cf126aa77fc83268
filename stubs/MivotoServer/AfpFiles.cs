using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MivotoServer
{
    public partial class AfpServer
    {
        private static readonly DateTime Epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly Dictionary<string, Volume> volumes = new Dictionary<string, Volume>();
        private readonly Dictionary<ushort, Fork> forks = new Dictionary<ushort, Fork>();
        private ushort nextFork;

        /// <summary>
        /// A top folder of the data folder. Files and folders get node IDs (2 is the volume's root)
        /// that follow them through renames and moves while the server runs. Paths inside the volume
        /// are kept as "a/b/c".
        /// </summary>
        private class Volume
        {
            internal string Name, Root;
            internal ushort Id;
            private readonly Dictionary<string, uint> ids = new Dictionary<string, uint> { [""] = 2 };
            private readonly Dictionary<uint, string> paths = new Dictionary<uint, string> { [2] = "" };
            private uint next = 17;

            internal string Full(string rel) => rel.Length == 0 ? Root : Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar));

            internal uint IdOf(string rel)
            {
                if (!ids.TryGetValue(rel, out var id))
                {
                    ids[rel] = id = next++;
                    paths[id] = rel;
                }
                return id;
            }

            internal string PathOf(uint id)
            {
                if (!paths.TryGetValue(id, out var rel)) throw new AfpError(ObjectNotFound);
                return rel;
            }

            /// <summary>
            /// from (and everything below it) now stands at to; null when it was deleted.
            /// </summary>
            internal void Moved(string from, string to)
            {
                foreach (var e in ids.Where(e => e.Key == from || e.Key.StartsWith(from + "/")).ToList())
                {
                    ids.Remove(e.Key);
                    if (to == null)
                    {
                        paths.Remove(e.Value);
                        continue;
                    }
                    var rel = to + e.Key.Substring(from.Length);
                    ids[rel] = e.Value;
                    paths[e.Value] = rel;
                }
            }
        }

        private class Fork
        {
            internal ushort Id;
            internal Session Owner;
            internal Volume Vol;
            internal uint Node;
            internal FileStream Stream;
            internal bool Read, Write, DenyRead, DenyWrite;
            internal readonly List<long[]> Locks = new List<long[]>();   // start, end
        }

        private static string NameOf(string rel) => rel.Substring(rel.LastIndexOf('/') + 1);
        private static string ParentOf(string rel) => rel.Substring(0, Math.Max(0, rel.LastIndexOf('/')));
        private static string Join(string dir, string name) => dir.Length == 0 ? name : dir + "/" + name;
        private static uint MacDate(DateTime utc) => utc <= Epoch ? 0 : (uint)(utc - Epoch).TotalSeconds;

        private IEnumerable<string> VolumeNames() =>
            Directory.GetDirectories(dataDir).Select(Path.GetFileName).Where(n => !n.StartsWith(".")).OrderBy(n => n, StringComparer.Ordinal);

        /// <summary>
        /// A top folder, or the user's own My folder (.home/&lt;login&gt;, made on first use) under
        /// the user's login.
        /// </summary>
        private Volume VolumeNamed(string name, string user)
        {
            var root = VolumeNames().Contains(name) ? Path.Combine(dataDir, name)
                : name == user ? Directory.CreateDirectory(Path.Combine(dataDir, ".home", user)).FullName
                : throw new AfpError(ParamErr);
            if (!volumes.TryGetValue(name, out var v))
            {
                volumes[name] = v = new Volume { Name = name, Root = root, Id = (ushort)(volumes.Count + 1) };
            }
            return v;
        }

        private Volume VolumeOf(Req r)
        {
            var id = r.U16();
            return volumes.Values.FirstOrDefault(v => v.Id == id) ?? throw new AfpError(ParamErr);
        }

        /// <summary>
        /// A directory ID and a path below it (elements separated by NUL bytes) to a path in the
        /// volume. Names come in decomposed (the Mac form) and are stored composed.
        /// </summary>
        private static string Resolve(Volume v, uint dirId, string afpPath)
        {
            var rel = v.PathOf(dirId);
            foreach (var name in afpPath.Split('\0').Where(n => n.Length != 0))
            {
                if (name == "." || name == ".." || name.Contains('/') || name.Contains('\\')) throw new AfpError(ParamErr);
                rel = Join(rel, name.Normalize(NormalizationForm.FormC));
            }
            return rel;
        }

        private static string ResolveIn(Volume v, Req r) => Resolve(v, r.U32(), r.Path());

        private static bool IsDir(Volume v, string rel) => Directory.Exists(v.Full(rel));

        private static bool Exists(Volume v, string rel) => IsDir(v, rel) || File.Exists(v.Full(rel));

        private bool IsOpen(Volume v, string rel) => forks.Values.Any(f => f.Vol == v && f.Node == v.IdOf(rel));

        /// <summary>
        /// The parameters of a file or directory in bitmap order; names are written after the fixed
        /// part, at an offset from the start of the block. Bits the client cannot ask for fail.
        /// </summary>
        private static void Params(Buf w, Volume v, string rel, bool isDir, ushort bitmap)
        {
            var unsupported = isDir ? 0x40 | 0x80 | 0x400 | 0x800 | 0x1000 | 0x4000 | 0x8000 : 0x40 | 0x80 | 0x1000 | 0x8000;
            if ((bitmap & unsupported) != 0) throw new AfpError(BitmapErr);
            var full = v.Full(rel);
            var info = isDir ? (FileSystemInfo)new DirectoryInfo(full) : new FileInfo(full);
            var start = w.Length;
            var nameAt = -1;
            if ((bitmap & 0x1) != 0) w.U16(0);
            if ((bitmap & 0x2) != 0) w.U32(rel.Length == 0 ? 1 : v.IdOf(ParentOf(rel)));
            if ((bitmap & 0x4) != 0) w.U32(MacDate(info.CreationTimeUtc));
            if ((bitmap & 0x8) != 0) w.U32(MacDate(info.LastWriteTimeUtc));
            if ((bitmap & 0x10) != 0) w.U32(0x80000000);           // never backed up
            if ((bitmap & 0x20) != 0) w.Bytes(new byte[32]);
            if ((bitmap & 0x100) != 0) w.U32(v.IdOf(rel));
            if (isDir)
            {
                if ((bitmap & 0x200) != 0) w.U16(Directory.GetFileSystemEntries(full).Length);
            }
            else
            {
                var length = ((FileInfo)info).Length;
                if ((bitmap & 0x200) != 0) w.U32((uint)Math.Min(length, uint.MaxValue));
                if ((bitmap & 0x400) != 0) w.U32(0);
                if ((bitmap & 0x800) != 0) w.U64(length);
            }
            if ((bitmap & 0x2000) != 0)
            {
                nameAt = w.Length;
                w.U16(0);
            }
            if (!isDir && (bitmap & 0x4000) != 0) w.U64(0);      // no resource forks
            if (nameAt >= 0)
            {
                w.Patch16(nameAt, w.Length - start);
                var name = Encoding.UTF8.GetBytes(rel.Length == 0 ? v.Name : NameOf(rel));
                w.U32(0);
                w.U16(name.Length);
                w.Bytes(name);
            }
        }

        /// <summary>
        /// The volume parameters in bitmap order, the name after them at its offset.
        /// </summary>
        private static void VolParams(Buf w, Volume v, ushort bitmap)
        {
            if ((bitmap & ~0xFFF) != 0) throw new AfpError(BitmapErr);
            var drive = new DriveInfo(Path.GetPathRoot(v.Root));
            var dir = new DirectoryInfo(v.Root);
            var start = w.Length;
            var nameAt = -1;
            if ((bitmap & 0x1) != 0) w.U16(0);
            if ((bitmap & 0x2) != 0) w.U16(2);                      // fixed directory IDs
            if ((bitmap & 0x4) != 0) w.U32(MacDate(dir.CreationTimeUtc));
            if ((bitmap & 0x8) != 0) w.U32(MacDate(dir.LastWriteTimeUtc));
            if ((bitmap & 0x10) != 0) w.U32(0x80000000);
            if ((bitmap & 0x20) != 0) w.U16(v.Id);
            if ((bitmap & 0x40) != 0) w.U32((uint)Math.Min(drive.AvailableFreeSpace, uint.MaxValue));
            if ((bitmap & 0x80) != 0) w.U32((uint)Math.Min(drive.TotalSize, uint.MaxValue));
            if ((bitmap & 0x100) != 0)
            {
                nameAt = w.Length;
                w.U16(0);
            }
            if ((bitmap & 0x200) != 0) w.U64(drive.AvailableFreeSpace);
            if ((bitmap & 0x400) != 0) w.U64(drive.TotalSize);
            if ((bitmap & 0x800) != 0) w.U32(4096);
            if (nameAt >= 0)
            {
                w.Patch16(nameAt, w.Length - start);
                w.Pstr(v.Name, MacEnc);
            }
        }

        /// <summary>
        /// The server time and the volumes, each with no flags and its name in UTF-8 (AFP 3).
        /// </summary>
        private int FPGetSrvrParms(Buf w)
        {
            var names = VolumeNames().ToList();
            w.U32(MacDate(DateTime.UtcNow));
            w.U8((byte)names.Count);
            foreach (var n in names)
            {
                w.U8(0);
                w.Pstr(n, Encoding.UTF8);
            }
            return 0;
        }

        private int FPOpenVol(Session s, Req r, Buf w)
        {
            var bitmap = r.U16();
            var v = VolumeNamed(r.Pstr(Encoding.UTF8).Normalize(NormalizationForm.FormC), s.User);
            w.U16(bitmap);
            VolParams(w, v, bitmap);
            return 0;
        }

        private int FPGetVolParms(Req r, Buf w)
        {
            var v = VolumeOf(r);
            var bitmap = r.U16();
            w.U16(bitmap);
            VolParams(w, v, bitmap);
            return 0;
        }

        private int FPOpenDir(Req r, Buf w)
        {
            var v = VolumeOf(r);
            var rel = ResolveIn(v, r);
            if (!IsDir(v, rel)) throw new AfpError(Exists(v, rel) ? ObjectTypeErr : ObjectNotFound);
            w.U32(v.IdOf(rel));
            return 0;
        }

        /// <summary>
        /// Lists a directory by name order, ReqCount entries from StartIndex (1 is the first). Each
        /// entry is its length (padded to even), a directory flag, a pad and its parameters; -5018
        /// says there is nothing from StartIndex on.
        /// </summary>
        private int FPEnumerateExt2(Req r, Buf w)
        {
            var v = VolumeOf(r);
            var dirId = r.U32();
            ushort fileBitmap = r.U16(), dirBitmap = r.U16();
            int count = r.U16(), startIndex = (int)r.U32(), maxReply = (int)r.U32();
            var rel = Resolve(v, dirId, r.Path());
            if (!IsDir(v, rel)) throw new AfpError(Exists(v, rel) ? ObjectTypeErr : ObjectNotFound);
            var names = Directory.GetFileSystemEntries(v.Full(rel)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
            if (startIndex < 1) throw new AfpError(ParamErr);
            if (startIndex > names.Count) throw new AfpError(ObjectNotFound);
            w.U16(fileBitmap);
            w.U16(dirBitmap);
            w.U16(0);                                   // the count, patched below
            var n = 0;
            foreach (var name in names.Skip(startIndex - 1).Take(count))
            {
                var child = Join(rel, name);
                var isDir = IsDir(v, child);
                var e = new Buf();
                Params(e, v, child, isDir, isDir ? dirBitmap : fileBitmap);
                if ((e.Length & 1) != 0) e.U8(0);
                if (n > 0 && w.Length + 4 + e.Length > maxReply) break;
                w.U16(4 + e.Length);
                w.U8((byte)(isDir ? 0x80 : 0));
                w.U8(0);
                w.Bytes(e.ToArray());
                n++;
            }
            w.Patch16(4, n);
            return 0;
        }

        private int FPGetFileDirParms(Req r, Buf w)
        {
            var v = VolumeOf(r);
            var dirId = r.U32();
            ushort fileBitmap = r.U16(), dirBitmap = r.U16();
            var rel = Resolve(v, dirId, r.Path());
            if (!Exists(v, rel)) throw new AfpError(ObjectNotFound);
            var isDir = IsDir(v, rel);
            w.U16(fileBitmap);
            w.U16(dirBitmap);
            w.U8((byte)(isDir ? 0x80 : 0));
            w.U8(0);
            Params(w, v, rel, isDir, isDir ? dirBitmap : fileBitmap);
            return 0;
        }

        /// <summary>
        /// Sets the modification date; the attributes, creation and backup dates and Finder info are
        /// read and left as the file system keeps them.
        /// </summary>
        private int FPSetFileParms(Req r)
        {
            var v = VolumeOf(r);
            var dirId = r.U32();
            var bitmap = r.U16();
            var rel = Resolve(v, dirId, r.Path());
            r.Even();
            if ((bitmap & ~(0x1 | 0x4 | 0x8 | 0x10 | 0x20)) != 0) throw new AfpError(BitmapErr);
            if (!Exists(v, rel)) throw new AfpError(ObjectNotFound);
            if ((bitmap & 0x1) != 0) r.U16();
            if ((bitmap & 0x4) != 0) r.U32();
            if ((bitmap & 0x8) != 0)
            {
                var modified = Epoch.AddSeconds(r.U32());
                if (IsDir(v, rel)) Directory.SetLastWriteTimeUtc(v.Full(rel), modified);
                else File.SetLastWriteTimeUtc(v.Full(rel), modified);
            }
            return 0;
        }

        private int FPCreateDir(Req r, Buf w)
        {
            var v = VolumeOf(r);
            var rel = ResolveIn(v, r);
            if (Exists(v, rel)) throw new AfpError(ObjectExists);
            if (rel.Length == 0 || !IsDir(v, ParentOf(rel))) throw new AfpError(ObjectNotFound);
            Directory.CreateDirectory(v.Full(rel));
            w.U32(v.IdOf(rel));
            return 0;
        }

        /// <summary>
        /// A soft create (flag bit 0x80 clear) fails on an existing file; a hard one empties it,
        /// unless it is open.
        /// </summary>
        private int FPCreateFile(byte flag, Req r)
        {
            var v = VolumeOf(r);
            var rel = ResolveIn(v, r);
            if (rel.Length == 0 || !IsDir(v, ParentOf(rel))) throw new AfpError(ObjectNotFound);
            if (IsDir(v, rel) || (File.Exists(v.Full(rel)) && (flag & 0x80) == 0)) throw new AfpError(ObjectExists);
            if (IsOpen(v, rel)) throw new AfpError(FileBusy);
            File.Create(v.Full(rel)).Dispose();
            return 0;
        }

        private int FPDelete(Req r)
        {
            var v = VolumeOf(r);
            var rel = ResolveIn(v, r);
            if (rel.Length == 0) throw new AfpError(AccessDenied);
            if (IsDir(v, rel))
            {
                if (Directory.GetFileSystemEntries(v.Full(rel)).Length != 0) throw new AfpError(DirNotEmpty);
                Directory.Delete(v.Full(rel));
            }
            else
            {
                if (!File.Exists(v.Full(rel))) throw new AfpError(ObjectNotFound);
                if (IsOpen(v, rel)) throw new AfpError(FileBusy);
                File.Delete(v.Full(rel));
            }
            v.Moved(rel, null);
            return 0;
        }

        private int FPRename(Req r)
        {
            var v = VolumeOf(r);
            var rel = ResolveIn(v, r);
            Move(v, rel, ParentOf(rel), r.Path());
            return 0;
        }

        /// <summary>
        /// Moves into the directory that the destination path names; an empty new name keeps the
        /// old one.
        /// </summary>
        private int FPMoveAndRename(Req r)
        {
            var v = VolumeOf(r);
            uint srcDir = r.U32(), dstDir = r.U32();
            var rel = Resolve(v, srcDir, r.Path());
            var to = Resolve(v, dstDir, r.Path());
            var name = r.Path();
            if (!IsDir(v, to)) throw new AfpError(ObjectNotFound);
            Move(v, rel, to, name.Length == 0 ? NameOf(rel) : name);
            return 0;
        }

        private void Move(Volume v, string rel, string toDir, string name)
        {
            if (name.Length == 0 || name.Contains('\0') || name.Contains('/') || name == "." || name == "..") throw new AfpError(ParamErr);
            var to = Join(toDir, name.Normalize(NormalizationForm.FormC));
            if (rel.Length == 0) throw new AfpError(AccessDenied);
            if (!Exists(v, rel)) throw new AfpError(ObjectNotFound);
            if (Exists(v, to)) throw new AfpError(ObjectExists);
            if (IsDir(v, rel)) Directory.Move(v.Full(rel), v.Full(to));
            else File.Move(v.Full(rel), v.Full(to));
            v.Moved(rel, to);
        }

        /// <summary>
        /// Opens the data fork. The access mode asks for read (1) and write (2) and denies others
        /// read (0x10) and write (0x20); a fork already open that conflicts makes it -5006.
        /// </summary>
        private int FPOpenFork(Session s, byte flag, Req r, Buf w)
        {
            var v = VolumeOf(r);
            var dirId = r.U32();
            var bitmap = r.U16();
            var mode = r.U16();
            var rel = Resolve(v, dirId, r.Path());
            if ((flag & 0x80) != 0) throw new AfpError(ParamErr);      // no resource forks
            if (IsDir(v, rel)) throw new AfpError(ObjectTypeErr);
            if (!File.Exists(v.Full(rel))) throw new AfpError(ObjectNotFound);
            var f = new Fork
            {
                Owner = s, Vol = v, Node = v.IdOf(rel),
                Read = (mode & 1) != 0, Write = (mode & 2) != 0, DenyRead = (mode & 0x10) != 0, DenyWrite = (mode & 0x20) != 0,
            };
            if (forks.Values.Any(o => o.Vol == v && o.Node == f.Node &&
                ((o.DenyRead && f.Read) || (o.DenyWrite && f.Write) || (f.DenyRead && o.Read) || (f.DenyWrite && o.Write))))
            {
                throw new AfpError(DenyConflict);
            }
            var parms = new Buf();
            Params(parms, v, rel, false, bitmap);
            f.Stream = new FileStream(v.Full(rel), FileMode.Open, f.Write ? FileAccess.ReadWrite : FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            // 0 and 0xFFFF are never fork numbers.
            do f.Id = ++nextFork; while (f.Id == 0 || f.Id == 0xFFFF || forks.ContainsKey(f.Id));
            forks[f.Id] = f;
            w.U16(bitmap);
            w.U16(f.Id);
            w.Bytes(parms.ToArray());
            return 0;
        }

        private Fork ForkOf(Session s, Req r)
        {
            return forks.TryGetValue(r.U16(), out var f) && f.Owner == s ? f : throw new AfpError(ParamErr);
        }

        private void CloseFork(Fork f)
        {
            f.Stream.Dispose();
            forks.Remove(f.Id);
        }

        /// <summary>
        /// Up to ReqCount bytes from Offset; fewer, and -5009, at the end of the file.
        /// </summary>
        private int FPReadExt(Session s, Req r, Buf w)
        {
            var f = ForkOf(s, r);
            long offset = r.S64(), count = r.S64();
            if (!f.Read) throw new AfpError(AccessDenied);
            if (offset < 0 || count < 0) throw new AfpError(ParamErr);
            var n = (int)Math.Max(0, Math.Min(count, f.Stream.Length - offset));
            var data = new byte[n];
            f.Stream.Position = offset;
            for (int got = 0, k; got < n; got += k)
            {
                if ((k = f.Stream.Read(data, got, n - got)) <= 0) throw new EndOfStreamException();
            }
            w.Bytes(data);
            return n < count ? EOFErr : 0;
        }

        /// <summary>
        /// Writes the data of the DSI Write at Offset, from the end of the fork when flag bit 0x80 is
        /// set, and answers the offset after it.
        /// </summary>
        private int FPWriteExt(Session s, byte flag, Req r, Buf w)
        {
            var f = ForkOf(s, r);
            long offset = r.S64(), count = r.S64();
            var data = r.Data();
            if (!f.Write) throw new AfpError(AccessDenied);
            if ((flag & 0x80) != 0) offset += f.Stream.Length;
            if (offset < 0 || count != data.Length) throw new AfpError(ParamErr);
            f.Stream.Position = offset;
            f.Stream.Write(data, 0, data.Length);
            f.Stream.Flush();
            w.U64(offset + data.Length);
            return 0;
        }

        /// <summary>
        /// Sets the data fork's length (bit 0x800, 64-bit, or 0x200, 32-bit).
        /// </summary>
        private int FPSetForkParms(Session s, Req r)
        {
            var f = ForkOf(s, r);
            var bitmap = r.U16();
            var length = bitmap == 0x800 ? r.S64() : bitmap == 0x200 ? r.U32() : throw new AfpError(BitmapErr);
            if (!f.Write) throw new AfpError(AccessDenied);
            if (length < 0) throw new AfpError(ParamErr);
            f.Stream.SetLength(length);
            return 0;
        }

        /// <summary>
        /// Locks (flag bit 1 clear) or unlocks a byte range of the fork, from the end of the fork when
        /// bit 0x80 is set; a negative length reaches to the end. A range that another fork of the
        /// file holds is -5013; an unlock must name the start of a lock of this fork.
        /// </summary>
        private int FPByteRangeLockExt(Session s, byte flag, Req r, Buf w)
        {
            var f = ForkOf(s, r);
            long start = r.S64(), length = r.S64();
            if ((flag & 0x80) != 0) start += f.Stream.Length;
            if (start < 0 || length == 0) throw new AfpError(ParamErr);
            var end = length < 0 || length > long.MaxValue - start ? long.MaxValue : start + length;
            if ((flag & 1) != 0)
            {
                if (f.Locks.RemoveAll(l => l[0] == start) == 0) throw new AfpError(RangeNotLocked);
            }
            else
            {
                foreach (var o in forks.Values.Where(o => o.Vol == f.Vol && o.Node == f.Node))
                {
                    if (o.Locks.Any(l => l[0] < end && start < l[1])) throw new AfpError(o == f ? RangeOverlap : LockErr);
                }
                f.Locks.Add(new[] { start, end });
            }
            w.U64(start);
            return 0;
        }
    }
}
