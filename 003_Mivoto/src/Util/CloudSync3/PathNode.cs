using System;
using System.Collections.Generic;

namespace Mivoto.Util.CloudSync3
{
    /// <summary>
    /// A tree of changed paths, one name per level, e.g. ["マイフォルダ","docs","*"]. A "*" name
    /// stands for everything at its level and below.
    /// </summary>
    public class PathNode
    {
        private const string Any = "*";

        private readonly Dictionary<string, PathNode> _children;
        private readonly bool _isAny;

        private PathNode(StringComparer comparer, bool isAny)
        {
            _children = new Dictionary<string, PathNode>(comparer);
            _isAny = isAny;
        }

        public static PathNode CreateTree(List<string[]> paths, StringComparer comparer)
        {
            var root = new PathNode(comparer, false);
            foreach (var path in paths)
            {
                var node = root;
                foreach (var name in path)
                {
                    if (!node._children.TryGetValue(name, out var child))
                    {
                        node._children[name] = child = new PathNode(comparer, name == Any);
                    }
                    node = child;
                }
            }
            return root;
        }

        /// <summary>
        /// The node for a name one level down, or null when no changed path passes there. Under a
        /// "*" every name is found, so its whole subtree passes.
        /// </summary>
        public PathNode Find(string key)
        {
            if (_isAny)
            {
                return this;
            }
            if (_children.TryGetValue(Any, out var any))
            {
                return any;
            }
            return _children.TryGetValue(key, out var child) ? child : null;
        }
    }
}
