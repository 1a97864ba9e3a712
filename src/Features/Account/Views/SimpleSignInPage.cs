/*
 * Builds a modal sign-in screen in code, with no XAML, as one grid of five rows whose controls
 * bind by property name to SimpleSignInViewModel. The page shows two input steps in the same rows:
 * an email step and a name step. The view model's Shows* flags decide which labels, entries,
 * buttons and the progress indicator are visible. Android back-button presses go to the view model
 * first.
 */
using Belnono.UI.Features.Account.ViewModels;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Resources;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.Markup.LeftToRight;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

namespace Belnono.UI.Features.Account.Views
{
    /// <summary>
    /// Class is a <see cref="Xamarin.Forms.ContentPage"/> that displays simple sign in controls.
    /// </summary>
    public sealed class SimpleSignInPage
        : ContentPageBase<SimpleSignInViewModel>
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public SimpleSignInPage()
        {
            // The whole layout is built once, in the constructor, so the controls exist before the
            // page is first shown.
            Build();
        }

        void Build()
        {
            // Runs before any control is created, so the view model is set up ahead of the
            // bindings declared below.
            InitializeViewModel();

            // Shell presents the page modally with an animation rather than pushing it onto the
            // navigation stack.
            Shell.SetPresentationMode(this, PresentationMode.ModalAnimated);
            BackgroundColor = ColorsDictionary.BackgroundLight;

            // The rows are Auto, Auto, Auto, Auto and Star, so row 4 takes all remaining height.
            // The controls share rows: row 2 holds one description per step, row 3 holds either
            // the email entry or the first-name entry, and row 4 holds the last-name entry
            // (top-aligned), both action buttons (bottom-aligned) and the centred indicator. The
            // Shows* bindings must keep controls that share a cell from being visible together.
            // Padding is left 16, top 0, right 16, bottom 16, so the close button sits flush with
            // the top edge.
            Content = new Grid
            {
                RowDefinitions = Rows.Define(
                    Auto,
                    Auto,
                    Auto,
                    Auto,
                    Star),
                Padding = new (16, 0, 16, 16),

                Children =
                {
                    new IconButton { Style = StylesDictionary.IconButtonNavigation }
                        .Right()
                        .Row(0)
                        .Bind("CloseCommand"),
                    new Label { Style = StylesDictionary.LabelTitle, Text = Localization.LabelEnterSimpleSignInTitle }
                        .TextCenterHorizontal()
                        .Row(1)
                        .Margins(
                            bottom: 32),
                    new Label { Style = StylesDictionary.LabelTextLight, Text = Localization.LabelEnterSimpleSignInDescription }
                        .Top()
                        .Row(2)
                        .Margins(
                            bottom: 16)
                        .Bind(IsVisibleProperty, "ShowsEmailViews"),
                    new Label { Style = StylesDictionary.LabelTextLight, Text = Localization.LabelEnterFirstAndLastName }
                        .Top()
                        .Row(2)
                        .Margins(
                            bottom: 16)
                        .Bind(IsVisibleProperty, "ShowsNameViews"),
                    new Entry { Style = StylesDictionary.Entry, Placeholder = Localization.EntryPlaceholderEmail, Keyboard = Keyboard.Email }
                        .Row(3)
                        .Bind(IsVisibleProperty, "ShowsEmailViews")
                        .Bind(Entry.TextProperty, "Email", BindingMode.TwoWay),
                    new Entry { Style = StylesDictionary.Entry, Placeholder = Localization.EntryPlaceholderFirstName }
                        .Top()
                        .Row(3)
                        .Margins(
                            bottom: 16)
                        .Bind(IsVisibleProperty, "ShowsNameViews")
                        .Bind(Entry.TextProperty, "FirstName", BindingMode.TwoWay),
                    new Entry { Style = StylesDictionary.Entry, Placeholder = Localization.EntryPlaceholderLastName }
                        .Top()
                        .Row(4)
                        .Bind(IsVisibleProperty, "ShowsNameViews")
                        .Bind(Entry.TextProperty, "LastName", BindingMode.TwoWay),
                    new Button { Style = StylesDictionary.ButtonPrimary, Text = Localization.ButtonTextContinue }
                        .Row(4)
                        .CenterHorizontal()
                        .Bottom()
                        .Margins(
                            bottom: 8)
                        .Bind(IsVisibleProperty, "ShowsContinueButton")
                        .Bind(Button.CommandProperty, "ContinueCommand"),
                    new Button { Style = StylesDictionary.ButtonPrimary, Text = Localization.ButtonTextSendSignInLink }
                        .Row(4)
                        .CenterHorizontal()
                        .Bottom()
                        .Margins(
                            bottom: 8)
                        .Bind(IsVisibleProperty, "ShowsSendSignInLinkButton")
                        .Bind(Button.CommandProperty, "SendSignInLinkCommand"),
                    new ActivityIndicator { Style = StylesDictionary.ProgressIndicator }
                        .Row(4)
                        .CenterVertical()
                        .Bind(IsVisibleProperty, "ShowsProgressIndicator")
                }
            };
        }

        /// <summary>
        /// If the view model exists, its bool answer is returned and the base handler is skipped;
        /// returning true cancels the default back navigation. The base behaviour runs only when
        /// ViewModel is null.
        /// </summary>
        protected override bool OnBackButtonPressed() =>
            ViewModel?.OnBackButtonPressed() ?? base.OnBackButtonPressed();
    }
}
