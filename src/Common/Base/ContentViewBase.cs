/*
 * Base for reactive content views whose view model is built off the UI thread. A subclass
 * registers query parameters with CollectQueryParameter and then calls InitializeViewModel, which
 * resolves the view model on Schedulers.TaskPool and assigns it to BindingContext on
 * Schedulers.Main. Disposing the view disposes the view model when it is a
 * DisposableReactiveObject.
 */
namespace Belnono.UI.Common.Base {
    using System;
    using Belnono.UI.Common.Services.Composition;
    using Belnono.UI.Common.Services.Scheduler;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using ReactiveUI.XamForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public abstract class ContentViewBase<TViewModel> : ReactiveContentView<TViewModel>, IDisposable
        where TViewModel : ViewModelBase {
        readonly IList<object> _queryParameters;

        protected static Func<bool, bool> Negate => static x => !x;

        protected ContentViewBase() {
            _queryParameters = new List<object>();
        }

        protected void CollectQueryParameter(object parameter) {
            _queryParameters.Add(parameter);
        }

        /// <summary>
        /// Call this only after every CollectQueryParameter call, because the collected list is
        /// handed to the resolver when the background work runs.
        /// </summary>
        protected void InitializeViewModel() {
            Scheduler.Schedule(Schedulers.TaskPool,
                               () => {
                                   var viewModel = ViewModelResolver.Instance.Resolve(this,
                                                                                      _queryParameters);

                                   Scheduler.Schedule(Schedulers.Main,
                                                      () => {
                                                          BindingContext = viewModel;
                                                      });
                               });
        }

        public void Dispose() {
            (ViewModel as DisposableReactiveObject)?.Dispose();
        }
    }
}
