/*
 * Defines the typed events built by EventEntries.GetAsEvent, one class per action and item kind,
 * nested in the static Events class. Each implements IEvent, which exposes only the timestamp and
 * action id, so code holding an IEvent must test the concrete type to reach paths. Single-item
 * events carry one Path and Scheme, plus INode except for trashes. Rename, copy and move events
 * carry old and new path, inode and scheme pairs, filled from the source and destination items.
 */
using System;

namespace Libms2.Model
{
    /// <summary>
    /// ファイル操作オブジェクトモデル。
    /// </summary>
    public static class Events
    {
        /// <summary>
        /// The only members shared by every event class; read-only here, while each class adds
        /// public setters.
        /// </summary>
        public interface IEvent
        {
            DateTimeOffset PerformedAt { get; }
            string ActionId { get; }
        }

        /// <summary>
        /// Fallback for unrecognized action and type combinations; it keeps no path or item data.
        /// </summary>
        public class Unknown : IEvent
        {
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
        }

        /// <summary>
        /// Create and modify events share this Path, INode and Scheme shape.
        /// </summary>
        public class FileCreated : IEvent
        {
            public string Path { get; set; }
            public string INode { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme Scheme { get; set; }
        }

        public class FolderCreated : IEvent
        {
            public string Path { get; set; }
            public string INode { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme Scheme { get; set; }
        }

        /// <summary>
        /// Unlike the create and modify events, trash events hold no inode.
        /// </summary>
        public class FileTrashed : IEvent
        {
            public string Path { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme Scheme { get; set; }
        }

        public class FolderTrashed : IEvent
        {
            public string Path { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme Scheme { get; set; }
        }

        /// <summary>
        /// Old values come from the record's source item and New values from its destination item.
        /// </summary>
        public class FileRenamed : IEvent
        {
            public string OldPath { get; set; }
            public string NewPath { get; set; }
            public string OldINode { get; set; }
            public string NewINode { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme OldPathScheme { get; set; }
            public ItemScheme NewPathScheme { get; set; }
        }

        public class FolderRenamed : IEvent
        {
            public string OldPath { get; set; }
            public string NewPath { get; set; }
            public string OldINode { get; set; }
            public string NewINode { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme OldPathScheme { get; set; }
            public ItemScheme NewPathScheme { get; set; }
        }

        /// <summary>
        /// Same shape as the rename events; only the class tells the action apart.
        /// </summary>
        public class FileCopied : IEvent
        {
            public string OldPath { get; set; }
            public string NewPath { get; set; }
            public string OldINode { get; set; }
            public string NewINode { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme OldPathScheme { get; set; }
            public ItemScheme NewPathScheme { get; set; }
        }

        /// <summary>
        /// Folder variants mirror the file ones field for field.
        /// </summary>
        public class FolderCopied : IEvent
        {
            public string OldPath { get; set; }
            public string NewPath { get; set; }
            public string OldINode { get; set; }
            public string NewINode { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme OldPathScheme { get; set; }
            public ItemScheme NewPathScheme { get; set; }
        }

        public class FileMoved : IEvent
        {
            public string OldPath { get; set; }
            public string NewPath { get; set; }
            public string OldINode { get; set; }
            public string NewINode { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme OldPathScheme { get; set; }
            public ItemScheme NewPathScheme { get; set; }
        }

        public class FolderMoved : IEvent
        {
            public string OldPath { get; set; }
            public string NewPath { get; set; }
            public string OldINode { get; set; }
            public string NewINode { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme OldPathScheme { get; set; }
            public ItemScheme NewPathScheme { get; set; }
        }

        /// <summary>
        /// Only a file variant exists; GetAsEvent turns a folder modify into Unknown.
        /// </summary>
        public class FileModified : IEvent
        {
            public string Path { get; set; }
            public string INode { get; set; }
            public DateTimeOffset PerformedAt { get; set; }
            public string ActionId { get; set; }
            public ItemScheme Scheme { get; set; }
        }
    }
}
