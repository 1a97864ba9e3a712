using System.Collections.Generic;
using Belnono.UI.Common.Base;
using ReactiveUI;

namespace Belnono.UI.Common.Services.Composition
{
    /// <summary>
    /// Gives views their view models from the composition root that the platform hands over at
    /// start, before the first view is built.
    /// </summary>
    public sealed class ViewModelResolver
    {
        readonly CompositionRootBase _compositionRoot;

        ViewModelResolver(CompositionRootBase compositionRoot)
        {
            _compositionRoot = compositionRoot;
        }

        public static ViewModelResolver Instance { get; private set; }

        public static void Initialize(CompositionRootBase compositionRoot)
        {
            Instance = new ViewModelResolver(compositionRoot);
        }

        public ViewModelBase Resolve(IViewFor view, IEnumerable<object> parameters) =>
            _compositionRoot.ResolveViewModel(view, parameters);
    }
}
