/*
 * Loads a web address passed through Shell navigation into a full-page WebView, shown modally with
 * a centred busy indicator and a close button. The Url query parameter sets up the view model,
 * whose Url is bound to the WebView as a UrlWebViewSource. The indicator is stopped by a Navigated
 * handler that is present only while the page is on screen. The WebView, indicator and button
 * share one grid cell, so later children are drawn on top of earlier ones.
 */
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Features.Web.ViewModels;
using Belnono.UI.Resources;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.Markup.LeftToRight;
using Xamarin.Forms;

namespace Belnono.UI.Features.Web.Views
{
    [QueryProperty("Url", NavigationPaths.ParamUrl)]
    public sealed class WebPage : ContentPageBase<WebViewModel>
    {
        /// <summary>
        /// These fields are filled by Assign inside Build and are used later by the appearing and
        /// disappearing handlers.
        /// </summary>
        private WebView _webView;
        private ActivityIndicator _progressIndicator;

        public WebPage()
        {
            Build();
        }

        private void Build()
        {
            Shell.SetPresentationMode(this, PresentationMode.Modal);
            BackgroundColor = ColorsDictionary.BackgroundLight;

            Content = new Grid
            {
                Children =
                {
                    new WebView().Assign(out _webView).Bind
                    (
                        WebView.SourceProperty,
                        nameof(ViewModel.Url),
                        source: x => new UrlWebViewSource {Url = x}
                    ),

                    new ActivityIndicator
                    {
                        Style = StylesDictionary.ProgressIndicator
                    }.Center().Assign(out _progressIndicator),

                    new IconButton {Style = StylesDictionary.IconButtonNavigation}
                        .Top()
                        .Right()
                        .Margins(0, 0, 16, 0)
                        .Bind(nameof(ViewModel.GoBackCommand))
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription is paired with the removal in OnDisappearing, so repeated
            // appearances never stack more than one handler.
            _webView.Navigated += OnWebViewNavigated;
        }

        private void OnWebViewNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Nothing in this page sets IsRunning back to true, so after the first completed
            // navigation the indicator stays stopped.
            _progressIndicator.IsRunning = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _webView.Navigated -= OnWebViewNavigated;
        }

        protected override bool OnBackButtonPressed()
        {
            return ViewModel?.OnBackButtonPressed() ?? base.OnBackButtonPressed();
        }

        public string Url
        {
            set
            {
                // The address is collected before InitializeViewModel runs; the view model is
                // created only once Shell has delivered the Url parameter.
                CollectQueryParameter(value);
                InitializeViewModel();
            }
        }
    }
}
