using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Genesis.Logging;

namespace Belnono.UI
{
    /// <summary>
    /// Operators shared by the services and view models. Errors that are caught here are written
    /// to the log, so nothing fails silently.
    /// </summary>
    public static class ObservableExtensions
    {
        static readonly ILogger Log = LoggerService.GetLogger(nameof(ObservableExtensions));
        static readonly ConditionalWeakTable<object, object> _boundItems = new ConditionalWeakTable<object, object>();

        /// <summary>
        /// Fire-and-forget: a failure of the task is logged instead of being lost.
        /// </summary>
        public static void Ignore(this Task @this) =>
            @this.ContinueWith(x => Log.Warn(x.Exception, "Ignored task failed: "), TaskContinuationOptions.OnlyOnFaulted);

        /// <summary>
        /// An action that throws on this scheduler is logged, and the scheduler keeps running.
        /// </summary>
        public static IScheduler LogExceptions(this IScheduler @this) =>
            @this.Catch<Exception>(e =>
            {
                Log.Error(e, "Scheduled action failed: ");
                return true;
            });

        public static IDisposable SubscribeSafe<T>(this IObservable<T> @this) => @this.SubscribeSafe(_ => { });

        /// <summary>
        /// An error ends the subscription and is logged instead of being thrown.
        /// </summary>
        public static IDisposable SubscribeSafe<T>(this IObservable<T> @this, Action<T> onNext) =>
            @this.Subscribe(onNext, e => Log.Error(e, "Unhandled error in a subscription: "));

        public static IObservable<T> CatchAndLogException<T>(this IObservable<T> @this) =>
            @this.CatchAndLogException(Observable.Empty<T>());

        public static IObservable<T> CatchAndLogException<T>(this IObservable<T> @this, T fallback) =>
            @this.CatchAndLogException(Observable.Return(fallback));

        /// <summary>
        /// The error is logged and the fallback continues in its place.
        /// </summary>
        public static IObservable<T> CatchAndLogException<T>(this IObservable<T> @this, IObservable<T> fallback) =>
            @this.Catch((Exception e) =>
            {
                Log.Warn(e, "Caught error: ");
                return fallback;
            });

        public static IObservable<T> CatchAndIgnoreException<T>(this IObservable<T> @this) =>
            @this.Catch(Observable.Empty<T>());

        public static IObservable<T> DoOnError<T>(this IObservable<T> @this, Action<Exception> onError) =>
            @this.Do(_ => { }, onError);

        public static IObservable<Exception> LogThrownException(this IObservable<Exception> @this) =>
            @this.Do(e => Log.Warn(e, "Command failed: "));

        public static IObservable<string> WhereNotEmpty(this IObservable<string> @this) =>
            @this.Where(x => !string.IsNullOrEmpty(x));

        public static IObservable<bool> WhereIsTrue(this IObservable<bool> @this) => @this.Where(x => x);

        public static IObservable<Unit> ToUnit<T>(this IObservable<T> @this) => @this.Select(_ => Unit.Default);

        public static IObservable<bool> ToTrue<T>(this IObservable<T> @this) => @this.Select(_ => true);

        public static IObservable<bool> Negate(this IObservable<bool> @this) => @this.Select(x => !x);

        public static IObservable<bool> CombineLatestAsAnd(this IObservable<bool> @this, IObservable<bool> other) =>
            @this.CombineLatest(other, (x, y) => x && y);

        /// <summary>
        /// Each list that passes makes up the whole collection, which is created when the reference
        /// is still null; disposing the owner's disposables empties it.
        /// </summary>
        public static IObservable<IEnumerable<T>> Bind<T>(this IObservable<IEnumerable<T>> @this,
                                                          ref ReadOnlyObservableCollection<T> collection,
                                                          CompositeDisposable disposables = null)
        {
            if (collection == null)
            {
                var items = new ObservableCollection<T>();
                collection = new ReadOnlyObservableCollection<T>(items);
                _boundItems.Add(collection, items);
            }
            var target = (IList<T>)_boundItems.GetValue(collection, _ => throw new ArgumentException("The collection was not created by Bind"));
            disposables?.Add(Disposable.Create(target.Clear));
            return @this.Do(x =>
            {
                var list = x.ToList();
                for (var i = 0; i < list.Count; i++)
                {
                    if (i == target.Count)
                    {
                        target.Add(list[i]);
                    }
                    else if (!ReferenceEquals(target[i], list[i]))
                    {
                        target[i] = list[i];
                    }
                }
                while (target.Count > list.Count)
                {
                    target.RemoveAt(target.Count - 1);
                }
            });
        }

        /// <summary>
        /// Disposes the items of each list that the next list no longer holds, and those of the
        /// last list when the subscription ends.
        /// </summary>
        public static IObservable<IEnumerable<T>> DisposeMany<T>(this IObservable<IEnumerable<T>> @this) =>
            Observable.Create<IEnumerable<T>>(observer =>
            {
                var current = new List<T>();
                void DisposeAll(IEnumerable<T> items)
                {
                    foreach (var item in items.OfType<IDisposable>())
                    {
                        item.Dispose();
                    }
                }
                var subscription = @this.Subscribe(x =>
                                                   {
                                                       var next = x.ToList();
                                                       DisposeAll(current.Where(y => !next.Any(z => ReferenceEquals(y, z))));
                                                       current = next;
                                                       observer.OnNext(next);
                                                   },
                                                   observer.OnError,
                                                   observer.OnCompleted);
                return Disposable.Create(() =>
                {
                    subscription.Dispose();
                    DisposeAll(current);
                });
            });
    }

    /// <summary>
    /// Bind with out lives apart from Bind with ref, which C# does not allow in one class.
    /// </summary>
    public static class BindOutExtensions
    {
        public static IObservable<IEnumerable<T>> Bind<T>(this IObservable<IEnumerable<T>> @this,
                                                          out ReadOnlyObservableCollection<T> collection,
                                                          CompositeDisposable disposables = null)
        {
            collection = null;
            return @this.Bind(ref collection, disposables);
        }
    }
}
