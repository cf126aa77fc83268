/*
 * Builds a fixed catalog of feature entries, each pairing display text that is looked up when
 * called, a method key, and a rule deciding from the selected file system entries whether the
 * feature applies. GetAllFeatures hands out the seven shared entries, and the comparer treats two
 * features as equal when their method keys match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LibShellActionShared {
  public class MivotoFeature {
    public MivotoFeature(Func<string> getDisplay, string method, Func<IEnumerable<FileSystemInfo>, bool> ifApply) {
      GetDisplay = getDisplay;
      Method = method;
      IfApply = ifApply;
    }

    /// <summary>
    /// A function rather than a string, so the text is read from strings on each call instead of
    /// being fixed at construction.
    /// </summary>
    public Func<string> GetDisplay { get; }
    public string Method { get; }
    public Func<IEnumerable<FileSystemInfo>, bool> IfApply { get; }
  }

  public class MivotoFeatures {
    public class EqualityComparerOfMivotoFeature : IEqualityComparer<MivotoFeature> {
      public static readonly EqualityComparerOfMivotoFeature Instance = new EqualityComparerOfMivotoFeature();
      /// <summary>
      /// A null feature or null key is read as an empty key, so two nulls compare equal.
      /// </summary>
      public bool Equals(MivotoFeature x, MivotoFeature y) { return (x?.Method ?? "") == (y?.Method ?? ""); }
      public int GetHashCode(MivotoFeature obj) { return (obj?.Method ?? "").GetHashCode(); }
    }

    /// <summary>
    /// Callers receive the features in exactly this order.
    /// </summary>
    public static IEnumerable<MivotoFeature> GetAllFeatures() {
      yield return Web;
      yield return FileBin;
      yield return DirectFileBin;
      yield return Upload;
      yield return Comment;
      yield return Metadata;
      yield return FileLink;
    }

    /// <summary>
    /// Count() walks the whole selection, and the rule passes only for exactly one entry.
    /// </summary>
    public static readonly MivotoFeature Web = new MivotoFeature(
      () => strings.FileWeb,
      "web",
      selectedObjects => selectedObjects.Count() == 1);

    /// <summary>
    /// All() is true for an empty selection, so the rule passes when nothing is selected.
    /// </summary>
    public static readonly MivotoFeature FileBin = new MivotoFeature(
      () => strings.FileSend,
      "fileBin",
      selectedObjects => selectedObjects.All(it => it is FileInfo));

    public static readonly MivotoFeature DirectFileBin = new MivotoFeature(
      () => strings.FileLocalSend,
      "directFileBin",
      selectedObjects => selectedObjects.All(it => it is FileInfo));

    /// <summary>
    /// Passes for any selection, including an empty one.
    /// </summary>
    public static readonly MivotoFeature Upload = new MivotoFeature(
      () => strings.ResumeUpload,
      "upload",
      selectedObjects => true);

    public static readonly MivotoFeature Comment = new MivotoFeature(
      () => strings.FileComment,
      "comment",
      selectedObjects => selectedObjects.Count() == 1);

    public static readonly MivotoFeature Metadata = new MivotoFeature(
      () => strings.Metadata,
      "metadata",
      selectedObjects => selectedObjects.Count() == 1);

    public static readonly MivotoFeature FileLink = new MivotoFeature(
      () => strings.FileLink,
      "filelink",
      selectedObjects => selectedObjects.All(it => it is FileInfo));
  }
}
