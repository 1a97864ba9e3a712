/*
 * Holds the address a web page should load, along with back navigation to the previous Shell
 * route.
 */
using System.Reactive;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Services.Navigation;
using ReactiveUI;

namespace Belnono.UI.Features.Web.ViewModels
{
    public sealed class WebViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;

        public WebViewModel(string url, INavigationService navigationService)
        {
            Url = url;
            _navigationService = navigationService;

            InitCommands();
        }

        private void InitCommands()
        {
            GoBackCommand = ReactiveCommand.CreateFromTask(_ => _navigationService.GoToAsync(".."));
        }

        /// <summary>
        /// Starts the back navigation without awaiting it and returns true, so the platform does
        /// not run its own back action as well.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            _navigationService.GoToAsync("..");
            return true;
        }

        public ReactiveCommand<Unit, Unit> GoBackCommand { get; private set; }

        public string Url { get; }
    }
}
