/*
 * Base of objects with the dispose pattern: DisposeManaged and DisposeUnmanaged run once.
 */
using System;

namespace Veldevik.Common
{
    public abstract class DisposableObject : IDisposable
    {
        ~DisposableObject()
        {
            Dispose(false);
        }

        private bool Disposing { get; set; }

        private bool Disposed { get; set; }

        public bool DisposingOrDisposed => Disposing || Disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (DisposingOrDisposed)
                return;
            Disposing = true;
            try
            {
                if (disposing)
                    DisposeManaged();
                DisposeUnmanaged();
            }
            finally
            {
                Disposing = false;
                Disposed = true;
            }
        }

        protected virtual void DisposeManaged()
        {
        }

        protected virtual void DisposeUnmanaged()
        {
        }
    }
}
