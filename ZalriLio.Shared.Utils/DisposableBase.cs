using System;

namespace ZalriLio.Shared.Utils
{
    /// <summary>
    /// IDisposable base: subclasses override Dispose(bool) and call CheckDisposed before using
    /// what they hold.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        private bool m_Disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose has run.
        /// </summary>
        protected void CheckDisposed()
        {
            if (m_Disposed)
                throw new ObjectDisposedException(GetType().FullName);
        }

        protected virtual void Dispose(bool disposing)
        {
            m_Disposed = true;
        }
    }
}
