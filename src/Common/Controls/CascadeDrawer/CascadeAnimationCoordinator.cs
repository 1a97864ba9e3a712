/*
 * Turns each drawer item's opening and closing events into one stream of per-level animation
 * instructions. Each AddItem call subscribes to that item's two tick streams and then increments
 * _childCount. Items must therefore be added in level order. The count read when a tick arrives
 * decides how many levels move. All subscriptions live in _disposables until Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Xamarin.Forms.Internals;

namespace Belnono.UI.Common.Controls.CascadeDrawer
{
    public sealed class CascadeAnimationCoordinator : IDisposable
    {
        public CascadeAnimationCoordinator()
        {
            _animationParamsSubject = new Subject<CascadeAnimationParams>();
            _disposables = new CompositeDisposable();
        }

        public void AddItem(IObservable<CascadeItemState> openingTicks, IObservable<CascadeItemState> closingTicks)
        {
            HandleOpeningTicks(openingTicks);
            HandleClosingTicks(closingTicks);
            _childCount++;
        }

        private void HandleOpeningTicks(IObservable<CascadeItemState> openingTicks)
        {
            openingTicks.SubscribeSafe(x =>
            {
                // Opening at level L with N items emits a +1 shift for levels L through N-1; for
                // example, L=1 and N=3 yields levels 1 and 2.
                var animationParamsList = Enumerable.Range(x.Level, _childCount - x.Level).Select(i => new CascadeAnimationParams(1, i)).ToList();
                if (!x.IsEnoughSpace)
                {
                    // When L is the last level, the range held only that one entry. It is replaced
                    // by level 0 sliding back and the last level staying put, and both of those
                    // entries rotate the icon.
                    if (x.Level == _childCount - 1)
                    {
                        animationParamsList.RemoveLast();
                        animationParamsList.Add(new CascadeAnimationParams(-1, 0, true));
                        animationParamsList.Add(new CascadeAnimationParams(0, _childCount - 1, true));
                    }
                    else
                    {
                        // Otherwise only the last level's +1 is dropped, and that level stays in
                        // place with its icon rotated.
                        animationParamsList.RemoveLast();
                        animationParamsList.Add(new CascadeAnimationParams(0, _childCount - 1, true));
                    }
                }
                animationParamsList.ForEach(i => _animationParamsSubject.OnNext(i));
            }).DisposeWith(_disposables);
        }

        private void HandleClosingTicks(IObservable<CascadeItemState> closingTicks)
        {
            closingTicks.SubscribeSafe(x =>
            {
                // Closing at level L emits a -1 shift for every level from L to the last.
                Enumerable.Range(x.Level, _childCount - x.Level).ForEach(i => _animationParamsSubject.OnNext(new CascadeAnimationParams(-1, i)));
            }).DisposeWith(_disposables);
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }

        public IObservable<CascadeAnimationParams> AnimationParamsTicks => _animationParamsSubject.AsObservable();

        private int _childCount;
        private readonly ISubject<CascadeAnimationParams> _animationParamsSubject;
        private readonly CompositeDisposable _disposables;
    }
}
