using System;

namespace ASE.Core
{
    /// <summary>
    /// Base for classes that free what they hold: DisposeManaged runs on the first Dispose only.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        private bool _disposed = false;

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            DisposeManaged();
        }

        protected virtual void DisposeManaged()
        {
        }
    }
}
