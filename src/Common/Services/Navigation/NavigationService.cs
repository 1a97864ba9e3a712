/*
 * Wraps Shell.Current navigation calls in tasks that subscribe on the injected scheduler, and
 * exposes Shell's Navigated event as an observable of its arguments. Shell.Current is read only
 * when a call runs or a subscriber attaches, not at construction, so the service can be built
 * before a Shell exists.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Belnono.UI.Common.Services.Navigation
{
    /// <summary>
    /// Navigates the current Shell; every call runs on the given main scheduler, since Shell may
    /// only be changed there.
    /// </summary>
    public sealed class NavigationService : INavigationService
    {
        readonly IScheduler _mainScheduler;

        public NavigationService(IScheduler mainScheduler)
        {
            _mainScheduler = mainScheduler;
        }

        public Task GoToAsync(string uri) => OnMain(() => Shell.Current.GoToAsync(uri));

        public Task PopAsync() => OnMain(() => Shell.Current.Navigation.PopAsync());

        public Task PopModalAsync() => OnMain(() => Shell.Current.Navigation.PopModalAsync());

        public Task PopToRootAsync() => OnMain(() => Shell.Current.Navigation.PopToRootAsync());

        /// <summary>
        /// Defer waits to call navigate until subscription, and SubscribeOn moves that subscription
        /// onto the scheduler, so the Shell call starts there; the returned task ends when the
        /// navigation task does and carries its exception.
        /// </summary>
        Task OnMain(Func<Task> navigate) =>
            Observable.Defer(() => navigate().ToObservable())
                      .SubscribeOn(_mainScheduler)
                      .ToTask();

        /// <summary>
        /// Defer reads Shell.Current separately for each subscriber, at the moment it subscribes.
        /// </summary>
        public IObservable<ShellNavigatedEventArgs> NavigatedTicks =>
            Observable.Defer(() => Observable.FromEventPattern<ShellNavigatedEventArgs>(h => Shell.Current.Navigated += h,
                                                                                      h => Shell.Current.Navigated -= h))
                      .Select(x => x.EventArgs);
    }
}
