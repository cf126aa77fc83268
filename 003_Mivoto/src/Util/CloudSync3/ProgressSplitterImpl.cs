using System;
using System.Collections.Generic;

namespace Mivoto.Util.CloudSync3
{
    /// <summary>
    /// The root of a progress tree: onChanged gets the root whenever any node changes. The root's
    /// percent is its child's, and ToString gives the names of the folders being walked, joined
    /// with "\" (e.g. "同期ルート\マイフォルダ\docs").
    /// </summary>
    public class ProgressSplitterImpl : IProgressSplitter
    {
        private readonly Action<IProgressSplitter> _onChanged;
        private readonly ProgressSplitterImpl _root;
        private readonly ProgressSplitterImpl _parent;
        private readonly string _display;
        private ProgressSplitterImpl _child;
        private int _count;
        private int _added;

        public ProgressSplitterImpl(Action<IProgressSplitter> onChanged)
        {
            _onChanged = onChanged;
            _root = this;
        }

        private ProgressSplitterImpl(ProgressSplitterImpl parent, string display)
        {
            _parent = parent;
            _root = parent._root;
            _display = display;
        }

        public IProgressSplitter Split(string display)
        {
            _child = new ProgressSplitterImpl(this, display);
            Changed();
            return _child;
        }

        public void SetCount(int count)
        {
            _count = count;
            Changed();
        }

        public void PreAdd(object item)
        {
            _added += 1;
            Changed();
        }

        public float GetPercent()
        {
            var childPercent = _child?.GetPercent() ?? 0f;
            if (_parent == null)
            {
                return childPercent;
            }
            if (_count <= 0)
            {
                return 0f;
            }
            // The item a running child stands for was counted when it started; it is done only
            // as far as the child is.
            var done = Math.Max(0, _added - (_child != null ? 1 : 0));
            return Math.Min(1f, (done + childPercent) / _count);
        }

        public void Dispose()
        {
            if (_parent != null && _parent._child == this)
            {
                _parent._child = null;
                Changed();
            }
        }

        public override string ToString()
        {
            var names = new List<string>();
            for (var node = _root._child; node != null; node = node._child)
            {
                names.Add(node._display);
            }
            return string.Join("\\", names);
        }

        private void Changed()
        {
            _root._onChanged?.Invoke(_root);
        }
    }
}
