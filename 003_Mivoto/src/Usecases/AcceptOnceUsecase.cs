using System;
using System.Threading;

namespace Mivoto.Usecases
{
    /// <summary>
    /// 最初の一回だけ受け付ける: the action made here runs on its first call only and ignores the
    /// later ones, so the answer a dialog's button gives is not replaced by the one its closing
    /// reports after it.
    /// </summary>
    public class AcceptOnceUsecase
    {
        public Action Create(Action action)
        {
            var accept = Create<object>(_ => action());
            return () => accept(null);
        }

        public Action<T> Create<T>(Action<T> action)
        {
            var accepted = 0;
            return it =>
            {
                if (Interlocked.Exchange(ref accepted, 1) == 0)
                    action(it);
            };
        }
    }
}
