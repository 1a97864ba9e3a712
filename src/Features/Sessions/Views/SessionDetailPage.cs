/*
 * Builds a Shell page, shown modally, that displays one session from a SessionDetailViewModel,
 * with the whole layout written in code through Xamarin Community Toolkit Markup bindings. Shell
 * hands navigation query values to the two write-only properties. Each one stores its value and
 * then asks the view model to initialize. The content row stacks a progress view, a content view
 * and an error view in the same cell, and only the view model's Shows* flags decide which of them
 * is visible. The hardware back button is passed on to the view model when one exists.
 */
using System.Collections.Generic;
using System.Linq;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Features.Sessions.ViewModels;
using Belnono.UI.Resources;
using Belnono.UI.Resources.Icons;
using FFImageLoading.Forms;
using Genesis.Logging;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.Markup.LeftToRight;
using Xamarin.Forms;
using static System.Linq.Enumerable;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

namespace Belnono.UI.Features.Sessions.Views
{
    /// <summary>
    /// Shell assigns the query value stored under each navigation key through the setter named
    /// here, so these keys must match the ones used when navigating to this page.
    /// </summary>
    [QueryProperty(nameof(SessionId), NavigationPaths.ParamSessionId)]
    [QueryProperty(nameof(PageParams), NavigationPaths.ParamSessionDetailPageParams)]
    public sealed class SessionDetailPage : ContentPageBase<SessionDetailViewModel>
    {
        
        /// <summary>
        /// This property is write-only and exists only for Shell. The value goes to
        /// CollectQueryParameter before InitializeViewModel runs, and that order lets the view
        /// model start with this value already collected. Initialization runs again each time
        /// either parameter is assigned.
        /// </summary>
        public string SessionId
        {
            set
            {
                CollectQueryParameter(value);
                InitializeViewModel();
            }
        }

        /// <summary>
        /// This follows the same collect-then-initialize order as SessionId, so whichever parameter
        /// arrives also triggers InitializeViewModel.
        /// </summary>
        public string PageParams
        {
            set
            {
                CollectQueryParameter(value);
                InitializeViewModel();
            }
        }

        /// <summary>
        /// These paths are relative to the binding context and are shared by several bindings
        /// below. The hero image URL path drives both the image source and the visibility of the
        /// image and its header.
        /// </summary>
        static string VmHeroImageUrlPath => "SessionDetail.Output.HeroImageUrl";
        static string VmSpeakersPath => "SessionDetail.Output.Speakers";
        static string VmKeywordsPath => "SessionDetail.Output.Keywords";
        static string VmContentBlocksPath => "SessionDetail.Output.ContentBlocks";
        
        /// <summary>
        /// The whole visual tree is built in the constructor, before Shell applies any query
        /// parameters.
        /// </summary>
        public SessionDetailPage() => Build();

        void Build()
        {
            // The page is presented modally within Shell navigation, not pushed as a normal page.
            Shell.SetPresentationMode(this, PresentationMode.Modal);
            
            BackgroundColor = ColorsDictionary.BackgroundLight;
            
            // The five rows follow PageRow, and the six columns hold the creation date in 0, the
            // creator name in 1, a Star filler in 3 and the share button in 4. The filler pushes
            // the share button to the right edge. The share button shows only when Status equals
            // Ready. The Delete button is hidden whenever ShowsProgressIndicator is true, because
            // Negate inverts that flag. The title and the back button both span all six columns,
            // and the back button is aligned to the right over the title.
            Content = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = Rows.Define(
                    (PageRow.NavigationBar, Auto),
                    (PageRow.Breadcrumbs, Auto),
                    (PageRow.Creation, Auto),
                    (PageRow.Content, Star),
                    (PageRow.Bottom, Auto)
                ),
                ColumnDefinitions = Columns.Define(Auto, Auto, Auto, Star, Auto, Auto),
                Padding = new Thickness(16, 0, 16, 0),
                Children =
                {
                    new Label { Style = StylesDictionary.LabelNavigationBarTitle }
                        .Row(PageRow.NavigationBar).ColumnSpan(6).Margins(0, 0, 0, 8)
                        .Bind("SessionDetail.Title"),
                    new IconButton { Style = StylesDictionary.IconButtonNavigation }
                        .Row(PageRow.NavigationBar).ColumnSpan(6)
                        .Right().Margins(0, 0, 0, 8)
                        .Bind(nameof(ViewModel.GoBackCommand)),
                    new IconButton { Style = StylesDictionary.IconButtonAccent, Icon = IconRef.Share, IconSize = 24 }
                        .Row(PageRow.Creation).Column(4)
                        .Paddings(left: 16)
                        .Bind(IsVisibleProperty, "SessionDetail.Status",
                            convert: (SessionStatus x) => x == SessionStatus.Ready)
                        .Bind(nameof(ViewModel.ShareCommand)),
                    new Label { Style = StylesDictionary.LabelTextLight }
                        .Row(PageRow.Creation).Column(0)
                        .Bind(nameof(ViewModel.CreationDateString)),
                    new Label { Style = StylesDictionary.LabelTextLight }
                        .Row(PageRow.Creation).Column(1)
                        .Margins(left: 16)
                        .Bind("SessionDetail.Creator.DisplayName"),
                    CreateProgressView()
                        .Row(PageRow.Content).ColumnSpan(6).CenterVertical()
                        .Bind(IsVisibleProperty, nameof(ViewModel.ShowsProgressIndicator)),
                    CreateContentView()
                        .Row(PageRow.Content).ColumnSpan(6).Margins(top: 16)
                        .Bind(IsVisibleProperty, nameof(ViewModel.ShowsContentView)),
                    CreateErrorView()
                        .Row(PageRow.Content).ColumnSpan(6).CenterVertical()
                        .Bind(IsVisibleProperty, nameof(ViewModel.ShowsErrorView)),
                    new Button
                    {
                        Style = StylesDictionary.Button,
                        Visual = VisualMarker.Default,
                        TextColor = ColorsDictionary.Error,
                        BackgroundColor = Color.Transparent,
                        TextTransform = TextTransform.None,
                        Text = UI.Resources.Localization.ButtonTextDelete
                    }
                        .Row(PageRow.Bottom).ColumnSpan(6).CenterHorizontal()
                        .Bind(nameof(ViewModel.DeleteCommand))
                        .Bind(IsVisibleProperty, nameof(ViewModel.ShowsProgressIndicator), 
                            convert: Negate)
                }
            };
        }
        
        /// <summary>
        /// The progress view pairs a spinner with UserInfoText, so the view model can describe what
        /// it is waiting for.
        /// </summary>
        static View CreateProgressView()
        {
            return new StackLayout
            {
                Spacing = 16, Children =
                {
                    new ActivityIndicator { Style = StylesDictionary.ProgressIndicator },
                    new Label { Style = StylesDictionary.LabelTextLight, HorizontalTextAlignment = TextAlignment.Center }
                        .CenterHorizontal()
                        .Bind(nameof(SessionDetailViewModel.UserInfoText))
                }
            };
        }
        
        /// <summary>
        /// The content view is scrollable. Seven Auto rows are followed by a Star row that holds
        /// the content blocks. The keywords header and the transcribed-text header have no
        /// visibility binding, so they always show. The keywords converter joins with a comma and a
        /// space, so ["ai", "ml"] becomes "ai, ml". The speakers header and the speakers text both
        /// hide when the list is null or empty, because x?.Any() ?? false yields false in both
        /// cases. Their text converter returns "" for a null list and otherwise joins speaker
        /// names, for example "Ann, Bo".
        /// </summary>
        static View CreateContentView() => new ScrollView
        {
            Content = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = Rows.Define(
                    Auto,
                    Auto,
                    Auto,
                    Auto,
                    Auto,
                    Auto,
                    Auto,
                    Star
                ),
                Children =
                {
                    new Label
                        {
                            // This header and the image in row 1 use the same converter, so both
                            // disappear together when HeroImageUrl is null or empty.
                            Style = StylesDictionary.LabelSessionDetailHeader,
                            Text = UI.Resources.Localization.LabelSessionDetailHeroImage
                        }
                        .Row(0).Top()
                        .Bind(IsVisibleProperty, VmHeroImageUrlPath, 
                            convert: (string x) => !string.IsNullOrEmpty(x)),
                    new CachedImage().Height(160)
                        .Row(1).CenterHorizontal()
                        .Bind(CachedImage.SourceProperty, VmHeroImageUrlPath)
                        .Margins(top: 16, bottom: 16)
                        .Bind(IsVisibleProperty, VmHeroImageUrlPath, 
                            convert: (string x) => !string.IsNullOrEmpty(x)),
                    new Label
                        {
                            Style = StylesDictionary.LabelSessionDetailHeader,
                            Text = UI.Resources.Localization.LabelSessionDetailKeywords,
                        }
                        .Row(2).Margins(top:16).Top(),
                    new Label { Style = StylesDictionary.LabelTextLight }
                        .Row(3)
                        .Margins(top: 16, bottom: 16).Top()
                        .Bind(VmKeywordsPath,
                            convert: (List<string> x) => string.Join(", ", x)),
                    new Label
                        {
                            Style = StylesDictionary.LabelSessionDetailHeader,
                            Text = UI.Resources.Localization.LabelSessionDetailSpeakers,
                        }
                        .Row(4).Top()
                        .Bind(IsVisibleProperty, VmSpeakersPath, 
                            convert: (IList<Speaker> x) => x?.Any() ?? false),
                    new Label { Style = StylesDictionary.LabelTextLight }
                        .Row(5)
                        .Bind(VmSpeakersPath,
                            convert: (List<Speaker> x) => x != null
                                ? string.Join(", ", x.Select(s => s.Name))
                                : "")
                        .Margins(top: 16).Top()
                        .Bind(IsVisibleProperty, VmSpeakersPath, 
                            convert: (IList<Speaker> x) => x?.Any() ?? false),
                    new Label
                        {
                            Style = StylesDictionary.LabelSessionDetailHeader,
                            Text = UI.Resources.Localization.LabelSessionDetailTranscribedText,
                        }
                        .Row(6).Margins(0, 16).Top(),
                    new ContentBlocksView { Style = StylesDictionary.LabelTextLight }
                        .Row(7).Margins(top: 16).Top()
                        .Bind(ContentBlocksView.SourceProperty, VmContentBlocksPath)
                }
            },
        };

        /// <summary>
        /// The error view reuses UserInfoText, so one message property serves both the progress
        /// state and the error state.
        /// </summary>
        static View CreateErrorView()
        {
            // The view starts hidden. Its ShowsErrorView binding, attached in Build, then controls
            // visibility from the view model.
            return new StackLayout
            {
                IsVisible = false, Spacing = 16, Children =
                {
                    new IconView
                    {
                        // A large 120-unit error icon is tinted with the accent color to match the
                        // page's other accent elements.
                        Icon = IconRef.Error,
                        IconSize = 120,
                        TintColor = ColorsDictionary.Accent
                    },
                    new Label { Style = StylesDictionary.LabelTextLight, HorizontalTextAlignment = TextAlignment.Center }
                        .CenterHorizontal()
                        .Bind(nameof(SessionDetailViewModel.UserInfoText))
                }
            };
        }
        
        /// <summary>
        /// Row(PageRow.X) uses the member's integer value as the grid row index, so the order here
        /// must match the order passed to Rows.Define in Build.
        /// </summary>
        enum PageRow
        {
            NavigationBar,
            /// <summary>
            /// No child is placed in this row, so its Auto height collapses to zero.
            /// </summary>
            Breadcrumbs,
            Creation,
            Content,
            Bottom
        }
        
        /// <summary>
        /// The view model's return value decides whether the back press is handled, and in
        /// Xamarin.Forms true stops the default navigation. When ViewModel is null, the base
        /// behavior applies.
        /// </summary>
        protected override bool OnBackButtonPressed() => ViewModel?.OnBackButtonPressed() ?? base.OnBackButtonPressed();
    }
}
