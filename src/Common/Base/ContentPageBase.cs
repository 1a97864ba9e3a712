namespace Belnono.UI.Common.Base {
    using System;
    using System.Collections.Generic;
    using Belnono.UI.Common.Services.Composition;
    using ReactiveUI.XamForms;

    /// <summary>
    /// Base for pages, the twin of ContentViewBase. The view model is resolved at once, because
    /// pages build views that copy ViewModel into their own BindingContext.
    /// </summary>
    public abstract class ContentPageBase<TViewModel> : ReactiveContentPage<TViewModel>
        where TViewModel : ViewModelBase {
        readonly IList<object> _queryParameters;

        /// <summary>
        /// Shared inverter for bool bindings; static, so it captures no page instance.
        /// </summary>
        protected static Func<bool, bool> Negate => static x => !x;

        protected ContentPageBase() {
            _queryParameters = new List<object>();
        }

        /// <summary>
        /// Call this for every parameter before InitializeViewModel, which reads the list.
        /// </summary>
        protected void CollectQueryParameter(object parameter) {
            _queryParameters.Add(parameter);
        }

        protected void InitializeViewModel() {
            BindingContext = ViewModelResolver.Instance.Resolve(this, _queryParameters);
        }
    }
}
