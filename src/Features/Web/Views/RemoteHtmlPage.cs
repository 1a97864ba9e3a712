/*
 * Shows the view model's remote-config HTML in a WebView as a modal Shell page, with a close
 * button overlaid on the top right. The view model is not built in the constructor. Shell passes
 * the key as a query parameter through the RemoteConfigKey setter, and only then is
 * InitializeViewModel called.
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
    [QueryProperty("RemoteConfigKey", NavigationPaths.ParamHtmlRemoteConfigKey)]
    public sealed class RemoteHtmlPage : ContentPageBase<RemoteHtmlViewModel>
    {
        public RemoteHtmlPage()
        {
            Build();
        }

        private void Build()
        {
            Shell.SetPresentationMode(this, PresentationMode.Modal);
            BackgroundColor = Color.White;

            Content = new Grid
            {
                Children =
                {
                    new WebView().Bind
                    (
                        WebView.SourceProperty,
                        nameof(ViewModel.Html),
                        source: x => new HtmlWebViewSource {Html = x}
                    ),

                    new IconButton {Style = StylesDictionary.IconButtonNavigation}
                        .Top()
                        .Right()
                        .Margins(0, 0, 16, 0)
                        .Bind(nameof(ViewModel.GoBackCommand))
                }
            };
        }

        protected override bool OnBackButtonPressed()
        {
            // If no view model exists yet, the base behaviour handles the back press.
            return ViewModel?.OnBackButtonPressed() ?? base.OnBackButtonPressed();
        }

        public string RemoteConfigKey
        {
            set
            {
                // The key is collected before InitializeViewModel runs, so the view model is
                // created only after the key is available; keep this order.
                CollectQueryParameter(value);
                InitializeViewModel();
            }
        }
    }
}
