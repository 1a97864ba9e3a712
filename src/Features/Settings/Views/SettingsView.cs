/*
 * Builds the settings screen in code with the Xamarin Community Toolkit markup extensions. The
 * screen is one five-row grid: the signed-in user's name with a sign-out button, an analytics
 * switch with a privacy-policy link, a feedback button, a version button, and a busy indicator
 * laid over everything. Each Create method returns one detached control tree, and Build places
 * each one in its grid row. Every control gets its data and commands through bindings that name
 * SettingsViewModel members by path.
 */
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Features.Settings.ViewModels;
using Belnono.UI.Resources;
using Belnono.UI.Resources.Fonts;
using Belnono.UI.Resources.Icons;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.Markup.LeftToRight;
using Xamarin.Forms;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

namespace Belnono.UI.Features.Settings.Views
{
    public sealed class SettingsView : ContentViewBase<SettingsViewModel>
    {
        public SettingsView()
        {
            Build();
        }

        /// <summary>
        /// InitializeViewModel runs before Content is assigned, so the view model is set up before
        /// any of the bindings below are created.
        /// </summary>
        private void Build()
        {
            InitializeViewModel();

            Content = new Grid
                {
                    BackgroundColor = ColorsDictionary.BackgroundLight,
                    RowDefinitions = Rows.Define(Auto, Auto, Star, Auto, Auto),
                    Children =
                    {
                        CreateUserRow()
                            .Row(0)
                            .Margins(0, 0, 0, 16)
                            .Bind(IsVisibleProperty, nameof(ViewModel.IsSignedIn)),
                        CreateAnalyticsRow().Row(1),

                        CreateFeedbackButton().Row(3).CenterHorizontal(),
                        CreateVersionButton().Row(4).CenterHorizontal().Bottom(),

                        CreateProgressIndicator().RowSpan(5).Center()
                    }
                }
                .Paddings(16, 16, 16, 8);
        }

        /// <summary>
        /// The user name fills the Star column, and the sign-out button takes its natural width in
        /// the Auto column.
        /// </summary>
        private static Grid CreateUserRow()
        {
            return new Grid
            {
                ColumnDefinitions = Columns.Define
                (
                    Star,
                    Auto
                ),
                Children =
                {
                    new Frame
                        {
                            BackgroundColor = ColorsDictionary.BackgroundLight,
                            Padding = 8,
                            Content = new Label {Style = StylesDictionary.LabelTextLight}
                                .CenterVertical()
                                .Bind
                                (
                                    Label.TextProperty,
                                    nameof(ViewModel.UserName)
                                )
                        }
                        .RowSpan(2)
                        .Column(0),

                    new Frame
                        {
                            BackgroundColor = ColorsDictionary.BackgroundLight,
                            Padding = 0,
                            Content = new IconButton
                                {
                                    Style = StylesDictionary.IconButtonAccent,
                                    Icon = IconRef.Logout,
                                    IconSize = 48,
                                    IconPadding = new Thickness(0, 4, 0, 20)
                                }
                                .Bind(nameof(ViewModel.SignOutCommand))
                        }
                        .Height(48)
                        .RowSpan(2)
                        .Column(1),

                    new Label
                        {
                            Style = StylesDictionary.LabelTextLight,
                            TextColor = ColorsDictionary.Accent,
                            FontSize = 12,
                            InputTransparent = true,
                            Text = Localization.ButtonTextSignOut
                        }
                        .Row(1)
                        .Column(1)
                        .CenterHorizontal()
                        .Bottom()
                        .Paddings(4, 0, 4, 4)
                }
            };
        }

        /// <summary>
        /// Holds the switch label and the switch in row 0, a one-unit divider in row 1, and the
        /// privacy-policy button in row 2. The divider and the button span both columns.
        /// </summary>
        private Frame CreateAnalyticsRow()
        {
            return new Frame
                {
                    BackgroundColor = ColorsDictionary.BackgroundLight,
                    Padding = 8,
                    Content = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        RowDefinitions = Rows.Define
                        (
                            Auto,
                            Auto,
                            Auto
                        ),
                        Children =
                        {
                            new Label {Style = StylesDictionary.LabelTextLight, Text = Localization.LabelSwitchAnalytics}
                                .Row(0)
                                .Column(0)
                                .CenterVertical()
                                .Left()
                                .Paddings(0, 14, 0, 14),
                            new Switch {OnColor = ColorsDictionary.SwitchOn, ThumbColor = ColorsDictionary.SwitchThumb}
                                .Row(0)
                                .Column(1)
                                .CenterVertical()
                                .Right()
                                .Invoke
                                (
                                    x =>
                                        x.Toggled += (sender, args) =>
                                            ViewModel?.SetIsAnalyticsEnabled(args.Value)
                                )
                                .Bind
                                (
                                    Switch.IsToggledProperty,
                                    nameof(ViewModel.IsAnalyticsEnabled)
                                ),
                            new BoxView {BackgroundColor = ColorsDictionary.DividerLight}
                                .Row(1)
                                .ColumnSpan(2)
                                .Height(1),
                            new Button {Style = StylesDictionary.ButtonSecondary, Visual = VisualMarker.Default, BackgroundColor = Color.Transparent, TextTransform = TextTransform.None,Text = Localization.DialogAnalyticsOptInPrivacyPolicyButton}
                                .Row(2)
                                .ColumnSpan(2)
                                .Top()
                                .Left()
                                .Bind(nameof(ViewModel.NavigateToPrivacyPolicyPageCommand))
                        }
                    }
                }
                .Paddings(8, 8, 8, 0);
        }

        /// <summary>
        /// The feedback button, the version button and the progress indicator all use TranslationX
        /// of -28. This moves them left only when drawn, after layout, so their space in the grid
        /// does not change.
        /// </summary>
        private static Button CreateFeedbackButton()
        {
            return new Button
                {
                    Style = StylesDictionary.ButtonPrimary,
                    Text = Localization.ButtonTextSendFeedback,
                    TranslationX = -28
                }
                .Bind(nameof(ViewModel.SendFeedbackCommand));
        }

        /// <summary>
        /// The label shows VersionText, and tapping it runs SendLogOutputCommand. Padding,
        /// background and font settings make it look like plain small text rather than a button.
        /// </summary>
        private static Button CreateVersionButton()
        {
            return new Button
                {
                    Style = StylesDictionary.Button,
                    FontFamily= FontRef.MontserratLight,
                    TextColor = ColorsDictionary.TextMedium,
                    Visual = VisualMarker.Default,
                    FontSize = 13,
                    TextTransform = TextTransform.None,
                    BackgroundColor = Color.Transparent,
                    Padding = 0,
                    TranslationX = -28
                }
                .Bind(Button.TextProperty, nameof(ViewModel.VersionText))
                .Bind
                (
                    nameof(ViewModel.SendLogOutputCommand)
                );
        }

        /// <summary>
        /// The indicator is visible only while ShowsProgressIndicator is true.
        /// </summary>
        private static ActivityIndicator CreateProgressIndicator()
        {
            return new ActivityIndicator
                {
                    Style = StylesDictionary.ProgressIndicator,
                    TranslationX = -28
                }
                .Bind
                (
                    IsVisibleProperty,
                    nameof(ViewModel.ShowsProgressIndicator)
                );
        }
    }
}
