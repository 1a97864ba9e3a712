/*
 * Shows the sessions of one board and group as a vertical list. The board and group ids are
 * collected as query parameters before the view model is initialized. The page is a single-row
 * grid in which a centered activity indicator overlaps a CollectionView bound to SessionCells.
 * Each list item is a fixed-height row with a full-width button underneath for opening details. A
 * date, two thin dividers, a title and an edit icon button are laid over that button.
 */
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Effects;
using Belnono.UI.Features.Sessions.ViewModels;
using Belnono.UI.Resources;
using Belnono.UI.Resources.Fonts;
using Belnono.UI.Resources.Icons;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

namespace Belnono.UI.Features.Sessions.Views
{
    public sealed class SessionsView : ContentViewBase<SessionsViewModel>
    {
        /// <summary>
        /// The grid has only one row, and Rows.Define is keyed by this enum.
        /// </summary>
        private enum PageRow
        {
            Collection
        }

        public SessionsView(Common.Models.Sessions.Board board, Common.Models.Sessions.Group group)
        {
            Build(board, group);
        }

        private void Build(Common.Models.Sessions.Board board, Common.Models.Sessions.Group group)
        {
            CollectQueryParameter(board.Id);
            CollectQueryParameter(group.Id);
            InitializeViewModel();
            
            // Both children span all three columns and sit in the same row, so the activity
            // indicator is drawn over the list rather than beside it. The 16-unit header and
            // footer boxes pad the top and bottom of the list. SelectionMode None leaves taps to
            // each item's button command instead of list selection.
            Content = new Grid
            {
                BackgroundColor = ColorsDictionary.BackgroundLight,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions = Rows.Define(
                    (PageRow.Collection, Star)
                ),
                ColumnDefinitions = Columns.Define(
                    Star, 
                    Star, 
                    Auto
                ),
                Children =
                {
                    new ActivityIndicator
                    {
                        // The indicator is shown only while ShowsProgressIndicator is true, and
                        // TranslationX moves it 28 units left of the grid's center.
                        Style = StylesDictionary.ProgressIndicator,
                        TranslationX = -28
                    }
                    .ColumnSpan(3)
                    .Center()
                    .Bind(
                        IsVisibleProperty,
                        nameof(SessionsViewModel.ShowsProgressIndicator)
                    ),
                    new CollectionView
                    {
                        ItemTemplate = CreateCollectionViewItemTemplate(),
                        ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
                        {
                            ItemSpacing = 12,
                        },
                        Header = new BoxView { HeightRequest = 16 },
                        Footer = new BoxView { HeightRequest = 16 },
                        VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                        SelectionMode = SelectionMode.None
                    }
                    .Row(PageRow.Collection)
                    .ColumnSpan(3)
                    .Bind(nameof(SessionsViewModel.SessionCells)),
                }
            };
        }
        
        /// <summary>
        /// The 68-high row uses five columns: 56 for the date, an Auto column for a divider, a Star
        /// column for the title, another Auto divider column and 56 for the edit icon. Each divider
        /// has Width 1, so its Auto column is 1 wide. Margins of 16 above and below leave each
        /// divider 36 tall inside the 68-high row.
        /// </summary>
        private static DataTemplate CreateCollectionViewItemTemplate() => new DataTemplate(
            () => new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 68,
                    ColumnDefinitions = Columns.Define(
                        56,
                        Auto,
                        Star,
                        Auto,
                        56
                    ),
                    Children =
                    {
                        new Button
                        {
                            // The button spans all five columns with a margin of 4 and acts as the
                            // tap target for the whole row. The labels and dividers on top set
                            // InputTransparent so that taps pass through them to the button. The
                            // edit IconButton is not input-transparent, so taps on it run
                            // EditTitleCommand rather than NavigateToDetailsCommand.
                            Style = StylesDictionary.ButtonSecondary,
                            Visual = VisualMarker.Material
                        }
                        .ColumnSpan(5)
                        .Margin(4)
                        .Bind(nameof(SessionCellViewModel.NavigateToDetailsCommand)),
                        
                        new Label
                            {
                                FontFamily = FontRef.MontserratSemiBold,
                                TextColor = ColorsDictionary.Accent,
                                HorizontalTextAlignment = TextAlignment.Center,
                                InputTransparent = true,
                                CharacterSpacing = 1.1,
                                LineHeight = 1.3,
                                FontSize = 12
                            }
                            .Column(0)
                            .CenterVertical()
                            .AndroidElevation()
                            .Bind(nameof(SessionCellViewModel.CreationDateString)),
                        
                        new BoxView
                        {
                            BackgroundColor = ColorsDictionary.DividerLight,
                            InputTransparent = true
                        }
                        .Column(1)
                        .Width(1)
                        .Start()
                        .Margins(0, 16, 0, 16)
                        .AndroidElevation()
                        .Effects(new DisableElevationShadowEffect()),
                        
                        new Label
                            {
                                Style = StylesDictionary.LabelTextLight,
                                HorizontalTextAlignment = TextAlignment.Center,
                                InputTransparent = true
                            }
                            .Column(2)
                            .CenterVertical()
                            .Start()
                            .Margin(8)
                            .AndroidElevation()
                            .Bind(nameof(SessionCellViewModel.Title)),
                        
                        new BoxView
                        {
                            BackgroundColor = ColorsDictionary.DividerLight,
                            InputTransparent = true
                        }
                        .Column(3)
                        .Width(1)
                        .Start()
                        .Margins(0, 16, 0, 16)
                        .AndroidElevation()
                        .Effects(new DisableElevationShadowEffect()),
                        
                        new IconButton
                            {
                                Style = StylesDictionary.IconButtonAccent,
                                Icon = IconRef.Edit,
                                IconSize = 24
                            }
                            .Column(4)
                            .Center()
                            .AndroidElevation()
                            .Bind(nameof(SessionCellViewModel.EditTitleCommand)),
                    }
                }
                .Paddings(16, 0, 16)
        );
    }
}
