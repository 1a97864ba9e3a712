/*
 * Exposes HTML taken from Firebase Remote Config under a key given at construction, along with a
 * way to close the page that shows it. The HTML is read once in the constructor, so later
 * remote-config updates do not reach an existing instance.
 */
using System.Reactive;
using System.Reactive.Linq;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Services.Navigation;
using Plugin.Firebase.RemoteConfig;
using ReactiveUI;

namespace Belnono.UI.Features.Web.ViewModels
{
    public sealed class RemoteHtmlViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;

        public RemoteHtmlViewModel
        (
            string remoteConfigKey,
            INavigationService navigationService,
            IFirebaseRemoteConfig remoteConfig
        )
        {
            _navigationService = navigationService;
            Html = remoteConfig.GetString(remoteConfigKey);

            InitCommands();
        }

        private void InitCommands()
        {
            // ".." is a Shell route that goes back one level from the current page.
            GoBackCommand = ReactiveCommand.CreateFromTask(_ => _navigationService.GoToAsync(".."));
        }

        /// <summary>
        /// Starts the back navigation without awaiting it and returns true, which tells the page
        /// the back press has been handled.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            _navigationService.GoToAsync("..");
            return true;
        }

        public ReactiveCommand<Unit, Unit> GoBackCommand { get; private set; }

        public string Html { get; }
    }
}
