/*
 * Builds one panel of a cascading drawer in code: a grid with a level-coloured background, a bold
 * centred title, a divider, an arrow toggle button and a frame that hosts caller-supplied content.
 * Each level alternates black and white and pushes its title further down. Pressing the arrow
 * raises Opening or Closing and then starts the matching animation. Open or closed is read from
 * the arrow's rotation rather than stored. CascadeItemState is an immutable pair of a level and a
 * space flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Belnono.UI.Resources.Icons;
using Genesis.Logging;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;
using Color = Xamarin.Forms.Color;

namespace Belnono.UI.Common.Controls.CascadeDrawer
{
    public sealed class CascadeDrawerItem : ContentView
    {
        public const double ArrowIconWidth = 36;

        private Label _labelHeader;
        private BoxView _divider;
        private IconButton _iconToggle;
        private Frame _contentFrame;

        public event EventHandler Opening;
        public event EventHandler Closing;

        public CascadeDrawerItem(int level)
        {
            Build(level);
        }

        private void Build(int level)
        {
            HorizontalOptions = LayoutOptions.Start;
            // The item starts fully transparent, and OpenAsync and CloseAsync fade only its
            // children, so nothing shows until this view's own Opacity is raised elsewhere.
            Opacity = 0;

            (Color bgColor, Color contentTextColor) = GetColors(level);

            // The toggle sits in column 1 spanning both 18-unit columns, 36 units in all, while
            // the background spans only columns 0 and 1, so the arrow's last 18 units hang past
            // the panel's edge. The title's top margin grows by 56 per level, for example level 2
            // gives 36 + 112 = 148.
            var grid = new Grid
            {
                RowDefinitions = Rows.Define(
                    (PageRow.HeaderTitle, Auto),
                    (PageRow.HeaderDivider, Auto),
                    (PageRow.Content, Star)
                ),
                ColumnDefinitions = Columns.Define(Star, 18, 18),
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin =  new Thickness(left: level == 0 ? -6: -18, top: 0, right: 0, bottom: 0),
                Children =
                {
                    // Background
                    new BoxView { BackgroundColor = bgColor }.RowSpan(3).ColumnSpan(2).AndroidElevation(3),

                    //Header label
                    new Label { TextColor = contentTextColor }.Row(PageRow.HeaderTitle).ColumnSpan(2).CenterVertical().CenterHorizontal().Bold().Margins(top: 36 + 56 * level, left: 0, right: 0, bottom: 0).Assign(out _labelHeader).AndroidElevation(3),

                    // header divider
                    new BoxView{ BackgroundColor = contentTextColor }.Row(PageRow.HeaderDivider).ColumnSpan(2).Height(2).CenterVertical().Assign(out _divider).AndroidElevation(3),

                    new IconButton
                    {
                        Icon = IconRef.ArrowLongLeft,
                        IconSize = 28,
                        IconPadding = 8,
                        TintColorBase = Color.Black,
                        TintColorPressed = Color.DarkGray,
                        BackgroundColor = Color.White,
                    }.Row(PageRow.HeaderDivider).Column(1).ColumnSpan(2).Assign(out _iconToggle).Invoke(x => x.Click += OnClickToggle).AndroidElevation(3),

                    new Frame
                    {
                        CornerRadius = 0f,
                        BackgroundColor = Color.Transparent,
                        HasShadow = false,
                    }.Row(PageRow.Content).Column(0).ColumnSpan(2).Padding(0).AndroidElevation(3).Assign(out _contentFrame)
                }
            };

            // The shadow is enabled on the grid only on iOS.
            grid.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetIsShadowEnabled(true).SetShadowColor(Color.Black).SetShadowOffset(new Size(1, -2)).SetShadowRadius(2).SetShadowOpacity(0.15);

            this.Content = grid;
        }

        private static (Color BgColor, Color ContentTextColor) GetColors(int level)
        {
            // Even levels get a black background with white text, odd levels the reverse, so
            // adjacent levels contrast. A negative odd level gives -1 from %, which also takes the
            // white branch.
            return (level % 2 == 0) ? (Color.Black, Color.White) : (Color.White, Color.Black);
        }

        private void OnClickToggle(object sender, EventArgs e)
        {
            // The event fires before the animation starts, and the returned task is not awaited,
            // so handlers run while the panel still shows its old state.
            if (IsCollapsed)
            {
                Opening?.Invoke(this, e);
                OpenAsync();
            }
            else
            {
                Closing?.Invoke(this, e);
                CloseAsync();
            }
        }

        public Task OpenAsync()
        {
            return Task.WhenAll(
                _iconToggle.RotateTo(0),
                _labelHeader.FadeTo(1),
                _divider.FadeTo(1),
                _contentFrame.FadeTo(1));
        }

        public Task CloseAsync()
        {
            return Task.WhenAll(
                _iconToggle.RotateTo(180),
                _labelHeader.FadeTo(0),
                _divider.FadeTo(0),
                _contentFrame.FadeTo(0));
        }

        public void SetTitle(string title) => _labelHeader.Text = title;

        public void SetContentView(View view) => _contentFrame.Content = view;

        /// <summary>
        /// Any rotation above zero counts as collapsed, including mid-way through either animation.
        /// A press during a close animation therefore reopens the panel.
        /// </summary>
        private bool IsCollapsed => _iconToggle.Rotation > 0;

        private enum PageRow { HeaderTitle, HeaderDivider, Content }
    }

    /// <summary>
    /// Carries a level together with a flag named for whether there is enough space; both are fixed
    /// at construction.
    /// </summary>
    public sealed class CascadeItemState
    {
        public CascadeItemState(int level, bool isEnoughSpace)
        {
            Level = level;
            IsEnoughSpace = isEnoughSpace;
        }

        public int Level { get; }

        public bool IsEnoughSpace { get; }
    }
}
