using System;
using System.Collections.Generic;

namespace ASE.Core
{
    /// <summary>
    /// Collects undo actions; Dispose runs each of them once, in the order they were added.
    /// </summary>
    public class CompositeDisposable : Disposable
    {
        private readonly List<Action> _actions = new List<Action>();

        public void Add(Action dispose)
        {
            _actions.Add(dispose);
        }

        protected override void DisposeManaged()
        {
            foreach (Action action in _actions)
                action();
            _actions.Clear();
        }
    }
}
