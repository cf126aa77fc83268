using System.Collections;
using System.Collections.Generic;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// A queue of work that may grow while it is being enumerated: an item added during a foreach
    /// is reached by the same foreach.
    /// </summary>
    public class InstructionQueue<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public void Add(T item) => items.Add(item);

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < items.Count; i++)
            {
                yield return items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
