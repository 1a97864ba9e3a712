namespace Belnono.UI.Common.Base {
    using System;
    using ReactiveUI;

    /// <summary>
    /// In contrast to ReactiveObject, this class allows for handling of disposable resources. An example use case of
    /// this is for observables when they emit an error. In this case, the subscription is disposed and should not be
    /// bound to any controls with INotifyPropertyChanged and the likes
    /// </summary>
    public class DisposableReactiveObject : ReactiveObject, IDisposable  {
        /// <summary>
        /// Makes repeated Dispose calls a no-op in this base body.
        /// </summary>
        bool disposed;

        public void Dispose() {
            Dispose(true);
            // Stops the finalizer from running Dispose(false) again after an explicit disposal.
            GC.SuppressFinalize(this);
        }

        ~DisposableReactiveObject() {
            Dispose(false);
        }

        /// <summary>
        /// Overrides should call base; the flag guards only this body, not theirs.
        /// </summary>
        public virtual void Dispose(bool disposing) {
            if (disposed) {
                return;
            }

            disposed = true;
        }
    }
}
