/*
 * Base view model that owns a CompositeDisposable: subclasses add subscriptions to Disposables,
 * and disposing the view model disposes all of them.
 */
namespace Belnono.UI.Common.Base {
    using System.Reactive.Disposables;

    public class ViewModelBase : DisposableReactiveObject {
        protected ViewModelBase() {
            Disposables = new CompositeDisposable();
        }

        public override void Dispose(bool disposing) {
            base.Dispose(disposing);

            Disposables
                .Dispose();
        }

        protected CompositeDisposable Disposables { get; }
    }
}
