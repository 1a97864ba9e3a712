// Stand-in for the Genesis.Observables package (not served by any registry): the one operator
// the app calls from it.
using System;
using System.Diagnostics;
using System.Reactive.Linq;

namespace Genesis.Observables
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// Passes every notification on unchanged and writes it to the debug output.
        /// </summary>
        public static IObservable<T> DebugWriteLine<T>(this IObservable<T> @this) =>
            @this.Do(x => Debug.WriteLine($"OnNext: {x}"),
                     e => Debug.WriteLine($"OnError: {e}"),
                     () => Debug.WriteLine("OnCompleted"));
    }
}
