// Stand-in for the ReactiveUI.XamForms package (not served by any registry): the platform's
// registrations, activation of pages and views and the main thread scheduler on Forms' main
// thread. ReactiveUI's own loader needs its internal interface, so the start registers them.
using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Splat;
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    public static class PlatformRegistrations
    {
        public static void Register()
        {
            Locator.CurrentMutable.RegisterConstant(new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            RxApp.MainThreadScheduler = new XamarinFormsScheduler();
        }
    }

    /// <summary>
    /// A page is active between appearing and disappearing; a view while it has a parent.
    /// </summary>
    public sealed class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) =>
            typeof(Page).IsAssignableFrom(view) || typeof(View).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view) =>
            view switch
            {
                Page page => Observable.Merge(
                    Observable.FromEventPattern(h => page.Appearing += h, h => page.Appearing -= h).Select(_ => true),
                    Observable.FromEventPattern(h => page.Disappearing += h, h => page.Disappearing -= h).Select(_ => false)),
                Element element => Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => element.PropertyChanged += h,
                                                                                                                      h => element.PropertyChanged -= h)
                                             .Where(x => x.EventArgs.PropertyName == nameof(Element.Parent))
                                             .Select(_ => element.Parent != null)
                                             .StartWith(element.Parent != null),
                _ => Observable.Return(false)
            };
    }

    /// <summary>
    /// Runs each action on Forms' main thread through Device.BeginInvokeOnMainThread.
    /// </summary>
    public sealed class XamarinFormsScheduler : LocalScheduler
    {
        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var result = new SerialDisposable();
            var cancelled = new BooleanDisposable();
            void Run() => Device.BeginInvokeOnMainThread(() =>
            {
                if (!cancelled.IsDisposed)
                {
                    result.Disposable = action(this, state);
                }
            });

            if (dueTime <= TimeSpan.Zero)
            {
                Run();
            }
            else
            {
                DefaultScheduler.Instance.Schedule(dueTime, Run);
            }
            return new CompositeDisposable(cancelled, result);
        }
    }
}
