/*
 * Shell navigation by URI plus popping pages, modals or back to root, with NavigatedTicks
 * streaming Shell navigated events.
 */
namespace Belnono.UI.Common.Services.Navigation {
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public interface INavigationService {
        Task GoToAsync(string uri);
        Task PopAsync();
        Task PopModalAsync();
        Task PopToRootAsync();
        IObservable<ShellNavigatedEventArgs> NavigatedTicks { get; }
    }
}
