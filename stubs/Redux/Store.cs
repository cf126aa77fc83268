// Stand-in for Redux.NET 2.0 (the Redux package), which no registry here serves. Only the members
// 002_Unpax uses: actions, a reducer and a store that applies them in order and lets observers
// follow its state, the latest state first (over System.Reactive).
using System;
using System.Reactive.Subjects;

namespace Redux
{
    public interface IAction { }

    public delegate TState Reducer<TState>(TState previousState, IAction action);

    public interface IStore<TState> : IObservable<TState>
    {
        IAction Dispatch(IAction action);
        TState GetState();
    }

    public class Store<TState> : IStore<TState>
    {
        private readonly object gate = new object();
        private readonly Reducer<TState> reducer;
        private readonly ReplaySubject<TState> states = new ReplaySubject<TState>(1);
        private TState state;

        public Store(Reducer<TState> reducer, TState initialState = default)
        {
            this.reducer = reducer;
            state = initialState;
            states.OnNext(state);
        }

        public IAction Dispatch(IAction action)
        {
            lock (gate)
            {
                state = reducer(state, action);
                states.OnNext(state);
            }
            return action;
        }

        public TState GetState()
        {
            lock (gate) return state;
        }

        public IDisposable Subscribe(IObserver<TState> observer) => states.Subscribe(observer);
    }
}
