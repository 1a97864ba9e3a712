// Stand-in for the ReactiveUI.Fody package's helpers (not served by any registry).
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    public static class ObservableAsPropertyExtensions
    {
        /// <summary>
        /// Makes the [ObservableAsProperty] property read the latest value of the observable (or
        /// initialValue before the first one) and raise its change each time.
        /// </summary>
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(this IObservable<TRet> item,
                                                                               TObj source,
                                                                               Expression<Func<TObj, TRet>> property,
                                                                               TRet initialValue = default)
            where TObj : ReactiveObject
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            var field = typeof(TObj).GetField($"<{name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
                        ?? throw new ArgumentException($"{typeof(TObj).Name}.{name} is not an auto-property");
            field.SetValue(source, initialValue);
            return new ObservableAsPropertyHelper<TRet>(item,
                                                        x =>
                                                        {
                                                            field.SetValue(source, x);
                                                            source.RaisePropertyChanged(name);
                                                        },
                                                        initialValue);
        }
    }
}
