using System;

namespace Mivoto.Util.CloudSync3
{
    /// <summary>
    /// The progress of a folder walk: each folder counts its items (SetCount), counts each one as
    /// it starts (PreAdd) and splits off a child for a subfolder it enters (Split, disposed when the
    /// subfolder is done), so the child's progress fills the share of the item it stands for.
    /// </summary>
    public interface IProgressSplitter : IDisposable
    {
        IProgressSplitter Split(string display);

        void SetCount(int count);

        void PreAdd(object item);

        /// <summary>The part done, from 0 to 1.</summary>
        float GetPercent();
    }
}
