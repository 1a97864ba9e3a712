/*
 * A grid that stacks one drawer item per level, plus an optional result view, and slides them
 * horizontally. The coordinator is created before the items, so each item's Opening and Closing
 * events are routed through it. Its instructions return to AnimateCascadeItem. The public methods
 * swap titles, content and the result view by closing levels, updating them and reopening.
 * ShowAsync and HideAsync slide the whole stack in or out.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Belnono.UI.Common.Controls.CascadeDrawer
{
    public sealed class CascadeDrawer : Grid, IDisposable
    {
        private const double ItemWidth = 240;
        /// <summary>
        /// 240 * 0.8 gives 192 units per shift step.
        /// </summary>
        private const double TranslationDistance = ItemWidth * 0.8;

        public CascadeDrawer(int levels)
        {
            Build(levels);
        }

        private void Build(int levels)
        {
            _disposables = new CompositeDisposable();
            _levels = levels;
            ColumnSpacing = 0;
            BackgroundColor = Color.Transparent;
            InitAnimationCoordinator();
            AddDrawerItems(levels);
        }

        private void InitAnimationCoordinator()
        {
            _coordinator = new CascadeAnimationCoordinator();
            _coordinator.AnimationParamsTicks.SubscribeSafe(AnimateCascadeItem).DisposeWith(_disposables);
        }

        private void AnimateCascadeItem(CascadeAnimationParams animationParams)
        {
            // Moves are relative, so factors of +1 and -1 cancel out over an open/close pair. The
            // result view follows every instruction by the same amount.
            var view = GetChildItemAt(animationParams.Level);
            var translateBy = animationParams.TranslateFactor * TranslationDistance;
            view.TranslateBy(translateBy, 0, 250, Easing.SinInOut);

            if (animationParams.ShouldRotateIcon)
            {
                // The close animation is started but not awaited.
                view.CloseAsync();
            }

            _resultView?.TranslateBy(translateBy, 0, 250, Easing.SinInOut);
        }

        /// <summary>
        /// Level 0 is the last drawer item in Children; ElementAt throws for a level outside the
        /// added range.
        /// </summary>
        private CascadeDrawerItem GetChildItemAt(int level)
        {
            //Reversed because they are added to the beginning to handle the correct z-index
            return Children.Where(x => x is CascadeDrawerItem).Cast<CascadeDrawerItem>().Reverse().ElementAt(level);
        }

        private void AddDrawerItems(int levels)
        {
            for (int i = 0; i < levels; i++)
            {
                AddDrawerItem(i);
            }
        }

        private void AddDrawerItem(int level)
        {
            var item = new CascadeDrawerItem(level)
            {
                WidthRequest = ItemWidth
            };
            // Inserting at index 0 puts each new level beneath the earlier ones, so level 0 ends
            // up drawn on top.
            Children.Insert(0, item);
            // IsEnoughSpace is evaluated each time an event fires, not when the item is added.
            _coordinator.AddItem(Observable.FromEventPattern(item, nameof(item.Opening)).Select(_ => new CascadeItemState(level, IsEnoughSpace())),
                Observable.FromEventPattern(item, nameof(item.Closing)).Select(_ => new CascadeItemState(level, IsEnoughSpace())));
        }

        /// <summary>
        /// Checks the first drawer item in Children, which is the highest level. The check asks
        /// whether one more 192-unit shift keeps its right edge inside the drawer. For example,
        /// X=0, TranslationX=240 and Width=240 give 672, so a drawer 700 wide has space. First
        /// throws when no items exist.
        /// </summary>
        private bool IsEnoughSpace()
        {
            var first = Children.First(x => x is CascadeDrawerItem);
            return first.X + first.TranslationX + TranslationDistance + first.Width < Width;
        }

        public void SetTitle(string title, int atLevel)
        {
            GetChildItemAt(atLevel).SetTitle(title);
        }

        public void SetContent(View view, int atLevel)
        {
            GetChildItemAt(atLevel).SetContentView(view);
        }

        public async Task HandleContentChangeAsync(string title, Xamarin.Forms.View view, int atLevel)
        {
            // With room, only level 1 closes and reopens fully. Without room, level 0 also closes
            // and level 1 is pushed one extra step left before reopening narrow.
            if (IsEnoughSpace())
            {
                await Task.WhenAll(CloseLevelAsync(1),
                    FadeOutResultViewAsync());
                SetTitle(title, atLevel);
                SetContent(view, atLevel);
                await OpenLevelAsync(1, true);
            }
            else
            {
                await Task.WhenAll(CloseLevelAsync(0),
                CloseLevelAsync(1, -TranslationDistance), FadeOutResultViewAsync());
                SetTitle(title, atLevel);
                SetContent(view, atLevel);
                await OpenLevelAsync(1, false);
            }
        }

        private Task FadeOutResultViewAsync()
        {
            return _resultView?.FadeTo(0) ?? Task.CompletedTask;
        }

        private Task CloseLevelAsync(int level, double additionalTranslationDistance = 0)
        {
            var levelItem = GetChildItemAt(level);
            // The target is absolute, for example -192+240=48 for level 1, -144 for level 1 with
            // the extra -192, and -192 for level 0.
            double expectedX = -TranslationDistance + level * ItemWidth + additionalTranslationDistance;
            return Task.WhenAll(levelItem.TranslateTo(expectedX, levelItem.Y, 250, Easing.SinInOut),
                levelItem.CloseAsync());
        }

        private Task OpenLevelAsync(int level, bool isEnoughSpace)
        {
            var levelItem = GetChildItemAt(level);
            return Task.WhenAll(levelItem.FadeTo(1),
            levelItem.OpenAsync(),
            levelItem.TranslateTo(isEnoughSpace ? ItemWidth : ((1.0 / 5) * ItemWidth), levelItem.Y, 250, Easing.SinInOut));
        }

        public async Task HandleResultChangedAsync(Xamarin.Forms.View view)
        {
            // The old result view and every level finish closing before the swap. The margin for 3
            // levels is 3*48-18=126. Inserting at index 0 draws the result view beneath all items.
            await Task.WhenAll(GetResultChangeAnimations());
            Children.TryRemove(_resultView);
            _resultView = view;
            _resultView.Opacity = 0;
            _resultView.Margin = new Thickness(_levels * (ItemWidth * 0.2) - 18, 0, 0, 0);
            Children.Insert(0, _resultView);
            await _resultView.FadeTo(1);
        }

        private IEnumerable<Task> GetResultChangeAnimations()
        {
            if (_resultView != null)
            {
                // The iterator is lazy, so these animations start only when Task.WhenAll
                // enumerates it.
                yield return _resultView.TranslateTo(0, _resultView.Y, 250, Easing.SinInOut);
                yield return _resultView.FadeTo(0);
            }
            yield return CloseAllLevels();
        }

        private Task CloseAllLevels()
        {
            // Level x ends at -192+240x-192x, that is -192, -144, -96 for levels 0 to 2.
            return Task.WhenAll(Enumerable.Range(0, _levels).Select(x => CloseLevelAsync(x, -x * TranslationDistance)));
        }

        public Task ShowAsync()
        {
            // The last child is the level 0 item, because every other view is inserted at index 0.
            // It starts one width off-screen to the left, then slides to 0.
            var last = Children.LastOrDefault();
            if (last == null)
            {
                throw new Exception("You need to add a child drawer item before showing it");
            }
            last.TranslationX = -last.Width;
            return Task.WhenAll(last.TranslateTo(0, last.Y, 250, Easing.SinInOut),
                last.FadeTo(1),
                this.BackgroundColorTo(Color.White, 250));
        }

        public Task HideAsync()
        {
            // Every child, including the result view, slides left by the drawer's width.
            var closeAnimations = Children.Select(x => x.TranslateBy(-Width, 0, 250, Easing.SinInOut));
            return Task.WhenAll(closeAnimations.Append(this.BackgroundColorTo(Color.Transparent, 250)));
        }

        public void Dispose()
        {
            // The drawer's subscription to the coordinator stream is released first, then the
            // coordinator's subscriptions to item events.
            _disposables.Dispose();
            _coordinator.Dispose();
        }

        private CompositeDisposable _disposables;
        private CascadeAnimationCoordinator _coordinator;
        private int _levels;
        private Xamarin.Forms.View _resultView;
    }
}
