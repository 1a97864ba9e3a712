using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Belnono.UI
{
    /// <summary>
    /// Observables of one value that complete at once.
    /// </summary>
    public static class Observables
    {
        public static IObservable<Unit> Unit => Observable.Return(System.Reactive.Unit.Default);

        public static IObservable<bool> True => Observable.Return(true);

        public static IObservable<bool> False => Observable.Return(false);
    }
}
